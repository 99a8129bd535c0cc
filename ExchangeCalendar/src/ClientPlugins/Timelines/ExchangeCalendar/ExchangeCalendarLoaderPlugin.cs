/*
 * Plugin constructor that wires the Exchange calendar timeline into the host. It first registers
 * the Office 365 authentication, credentials and calendar service instances. It then registers,
 * under the same type name constant: the timeline type, a factory producing
 * ExchangeCalendarTimeline, an entity factory for SingleGroupActivity, a day view loader, the
 * add-timeline wizard view model, the source type description and an activity fetcher. The loader
 * and fetcher are built once here and shared by every timeline of this type.
 */
using System;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Exchange timeline plugin.
    /// </summary>
    [PluginAttribute]
    public class ExchangeCalendarLoaderPlugin
    {
        private readonly ITranslator _translator;
        /// <summary>
        /// Translation key, not display text. It is resolved through lambdas, so the name is looked
        /// up each time it is requested.
        /// </summary>
        private const string Name = "ManicTime.Plugin.ExchangeCalendar.Name";
        
        /// <summary>
        /// Exchange calendar timeline plugin.
        /// </summary>
        /// <param name="serviceLocator">Service locator.</param>
        /// <param name="translator">Translation ability.</param>
        /// <param name="timelineTypeRegistry">Timeline type registry.</param>
        /// <param name="sourceTypeRegistry">Source type registry.</param>
        /// <param name="objectBuilder">Object builder.</param>
        /// <param name="pluginContext">Plugin context.</param>
        /// <param name="serviceRegistry">Services.</param>
        public ExchangeCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext,
            IServiceRegistry serviceRegistry)
        {
            // These registrations come before the Build calls below, so objects built afterwards
            // can resolve these services if they need them.
            serviceRegistry.RegisterInstance<Office365Authentication>();
            serviceRegistry.RegisterInstance<Office365Credentials>();
            serviceRegistry.RegisterInstance<Office365CalendarService>();

            _translator = translator;

            // Built once and reused for every Exchange calendar timeline, through the day view
            // registration further down.
            ExchangeCalendarDayViewLoader exchangeCalendarDayViewLoader =
                objectBuilder.Build<ExchangeCalendarDayViewLoader>();

            // WithAllowMultipleInstances(true) lets more than one timeline of this type exist at
            // the same time.
            TimelineType timelineType = new TimelineType(
                pluginContext.Spec,
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => _translator.GetTranslation(Name))
                .WithAllowMultipleInstances(true);

            timelineTypeRegistry.RegisterTimeline(timelineType);
            // The factory lambda captures timelineType, so every timeline it creates shares the
            // same type instance. Each timeline's default display name is taken from that type.
            timelineTypeRegistry.RegisterTimelineFactory<ExchangeCalendarTimeline>(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () =>
                    new ExchangeCalendarTimeline(
                        timelineType,
                        "ExchangeCalendar",
                        "Calendars - Exchange",
                        timeline => timeline.TimelineType.GetDefaultDisplayName()));

            // Entities of this timeline type are created as SingleGroupActivity.
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                exchangeCalendarDayViewLoader);

            // A method group is passed rather than an instance, so the wizard view model is
            // resolved from the service locator on each request instead of once here.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                serviceLocator.GetInstance<Wizard.AddExchangeCalendarSourceTimelineViewModel>);

            // Both the name and the description are translated lazily through lambdas. The
            // description uses the constructor's translator parameter, which is the same object
            // stored in _translator.
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(
                    ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    () => _translator.GetTranslation(Name),
                    sortOrder: 5)
                    .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                    .WithIcon32Path("pack://application:,,,/Office365Controller;component/Resources/Icons/Office365_32px.png")
                    .WithGetDescription(()=> translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Description")));

            // The fetcher is built once and registered under the same type name as the loader and
            // source type.
            sourceTypeRegistry.RegisterActivityFetcher(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                objectBuilder.Build<ExchangeCalendarActivityFetcher>());
        }
    }
}
