/*
 * Sets up a Google Calendar timeline in the host application when the plugin is constructed. It
 * registers a shared calendar service and importer, the timeline type and its factories, a day
 * view loader, an add-timeline view model factory, the source type and an activity fetcher, with
 * the timeline and source registrations keyed by one type name. The two data classes hold a
 * calendar's events, and each event is converted from a Google Calendar API event, using either
 * its date-time or its date-only value.
 */
using System;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarLoaderPlugin
    {
        /// <summary>
        /// This holds the same string as TimelineTypeName, and the constructor keys all of its
        /// timeline and source registrations by TimelineTypeName.
        /// </summary>
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string PluginNameKey = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder, PluginContext pluginContext, IServiceRegistry serviceRegistry)
        {
            // The service is built over the plugin's content directory and registered as an
            // instance, so later lookups get this same object.
            var googleCalendarService = new GoogleCalendarService(pluginContext.ContentDir);
            serviceRegistry.RegisterInstance<GoogleCalendarService>(googleCalendarService);

            serviceRegistry.RegisterInstance<GoogleCalendarImporter>();

            // Built once here, so the registration below hands this single loader to every
            // timeline of the type.
            GoogleCalendarDayViewLoader dayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();

            // Multiple instances are allowed, so several timelines of this type can coexist. The
            // name lambda re-reads the translation at each call.
            TimelineType timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName,
                () => translator.GetTranslation(PluginNameKey)).WithAllowMultipleInstances(true);
            timelineTypeRegistry.RegisterTimeline(timelineType);

            // Each call creates a new timeline that shares the one registered timelineType and
            // takes its display name from that type's default.
            timelineTypeRegistry.RegisterTimelineFactory<GoogleCalendarTimeline>(TimelineTypeName,
                () =>
                    new GoogleCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName,
                        c => c.TimelineType.GetDefaultDisplayName()));

            // Each call yields a fresh SingleGroupActivity as the entity for this timeline type.
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName,
                () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, dayViewLoader);

            // The view model is resolved from the service locator each time the factory runs, not
            // once at startup.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName,
                () => serviceLocator.GetInstance<AddGoogleCalendarTimelineViewModel>());

            sourceTypeRegistry.RegisterSourceType(
                new SourceType(TimelineTypeName, () => translator.GetTranslation("ManicTime/.NET/timeline_default_name"),
                        0)
                    .WithHelpTopic(WebTopics.HelpAddGoogleTimeline)
                    .WithIcon32Path("GoogleCalendarLogoMedium.png")
                    .WithGetDescription(() => translator.GetTranslation("ManicTime/ClientPlugins/timeline_description"))
            );

            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName,
                objectBuilder.Build<GoogleCalendarActivityFetcher>());
        }
    }

    public class CalendarGroup
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public int Color { get; set; }

        public CalendarEvent[] CalendarEvents { get; set; }
    }

    public class CalendarEvent
    {
        public string Id { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Summary { get; set; }

        public string Description { get; set; }

        public string Location { get; set; }

        public bool IsAllDay { get; set; }

        public static CalendarEvent FromGoogleEvent(Google.Apis.Calendar.v3.Data.Event googleEvent)
        {
            var calendarEvent = new CalendarEvent
            {
                Id = googleEvent.Id,
                Summary = googleEvent.Summary,
                Description = googleEvent.Description,
                Location = googleEvent.Location
            };

            // A missing start date-time marks an all-day event, which carries only a date string.
            calendarEvent.IsAllDay = googleEvent.Start.DateTime == null;
            // A date-only value such as "yyyy-MM-dd" parses to midnight of that day. ParseExact
            // throws if the string does not match that exact format.
            calendarEvent.StartTime = googleEvent.Start.DateTime == null
                ? DateTime.ParseExact(googleEvent.Start.Date, "yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture)
                : googleEvent.Start.DateTime.Value;
            // The end is tested on its own DateTime, not on IsAllDay, and a date-only end is used
            // as given with no adjustment.
            calendarEvent.EndTime = googleEvent.End.DateTime == null
                ? DateTime.ParseExact(googleEvent.End.Date, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)
                : googleEvent.End.DateTime.Value;

            return calendarEvent;
        }
    }
}
