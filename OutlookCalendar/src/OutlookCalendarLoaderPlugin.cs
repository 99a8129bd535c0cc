/*
 * Registers the Outlook calendar timeline and source types with the host, all from the plugin's
 * constructor. It registers the timeline type first, then a factory that builds an
 * OutlookCalendarTimeline, then an entity factory for SingleGroupActivity. After that it registers
 * the source type, chained with its activity fetcher, day view loader and add-timeline wizard view
 * model factory. Every registration uses the same type-name key, so the host can link these pieces
 * to each other. The only state kept is the translator, which the deferred display-name lambdas
 * read later.
 */
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarLoaderPlugin
    {
        private readonly ITranslator translator;

        /// <summary>
        /// Translation key for the plugin's display name, used by the timeline type, the timeline
        /// factory and the source type.
        /// </summary>
        const string PluginNameKey = "ManicTime.Plugin.OutlookCalendar.Name";
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, 
            ITimelineTypeRegistry timelineTypeRegistry,  
            ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext)
        {
            this.translator = translator;
            // The name is passed as a lambda, so it is translated each time it is read rather than
            // once here. Allowing multiple instances lets a user add more than one timeline of
            // this type.
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => this.translator.GetTranslation(PluginNameKey)).WithAllowMultipleInstances(true);
            timelineTypeRegistry.RegisterTimeline(timelineType);
            // Each call of this factory captures the timelineType built above and looks up the
            // name and description translations again.
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new OutlookCalendarTimeline(
                timelineType, 
                translator.GetTranslation(PluginNameKey), 
                translator.GetTranslation("ManicTime.Plugin.OutlookCalendar.Description"), 
                t => t.TimelineType.GetDefaultDisplayName()));
            timelineTypeRegistry
                .RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity());

            var dayViewLoader = objectBuilder.Build<OutlookCalendarDayViewLoader>();
            sourceTypeRegistry
                .RegisterSourceType(new SourceType(TimelineTypeName, () => this.translator.GetTranslation(PluginNameKey))
                    .WithHelpTopic(WebTopics.HelpAddOutlookTimeline)
                    .WithIcon32Path("Timelines/OutlookCalendar/En/Icon32/timeline_source_type.png")
                    .WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.OutlookCalendar.Description")))
                .RegisterActivityFetcher(TimelineTypeName, objectBuilder.Build<OutlookCalendarActivityFetcher>())
                .RegisterDayViewLoader(TimelineTypeName, dayViewLoader)
                .RegisterAddTimelineViewModelFactory(TimelineTypeName, serviceLocator.GetInstance<AddOutlookCalendarSourceTimelineViewModel>);
        }
    }
}
