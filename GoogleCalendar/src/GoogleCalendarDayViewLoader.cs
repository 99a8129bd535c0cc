/*
 * Loads day-view data for Google Calendar timelines on a background work item and reports each
 * timeline's result separately through the callback. For each timeline, it asks the importer for
 * activities in the requested local time range. The entity factory creates the groups and
 * activities bound to that timeline, and they are wrapped in a DayViewLoadResult with no folders.
 * The timestamp values in the dictionary are never read; only its keys are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // BeginLoad returns at once, and onLoadComplete runs on the worker thread once per
            // timeline rather than once with every result together.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // A failure for one timeline is reported with a null result for that
                        // timeline alone, and the loop moves on to the next one.
                        try
                        {
                            // The cast to GoogleCalendarTimeline throws for any other timeline
                            // type, and the catch below reports that. If the callback itself
                            // throws here, it is called a second time for the same timeline with a
                            // null result.
                            onLoadComplete(
                                new[] { timeline }.ToDictionary(
                                    t => t,
                                    t => new DayViewLoadResult(
                                        _googleCalendarImporter.GetEvents(
                                            ((GoogleCalendarTimeline)t).TimelineKey,
                                            () => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(timeline),
                                            () => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(timeline),
                                            ((GoogleCalendarTimeline)t).CalendarsToShow,
                                            fromLocalTime,
                                            toLocalTime
                                            ),
                                        new Folder[0],
                                        null)),
                                null);
                        }
                        catch (Exception e)
                        {
                            onLoadComplete(
                                new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult)null),
                                e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // This is reached only if enumerating the keys fails or the callback throws
                    // inside the inner catch, and then every timeline is reported as null with the
                    // error.
                    onLoadComplete(
                        timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null),
                        e);
                }
            });
        }
    }
}
