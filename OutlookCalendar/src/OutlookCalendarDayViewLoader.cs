/*
 * Loads calendar events for the day view on a worker thread and returns to the caller at once. For
 * each requested timeline it calls OutlookCalendarImporter over the given local-time range. It
 * reports that timeline alone through onLoadComplete, so the callback can run several times,
 * always off the calling thread. A failure in one timeline is logged and reported with a null
 * result and the exception, and the loop then moves on to the next timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;

using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Time;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader: IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GlobalAppSettings _globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<
                Dictionary<Timeline, DayViewLoadResult>,

                Exception> onLoadComplete)
        {
            // Everything inside runs on the queued work item, so exceptions never reach the caller
            // of BeginLoad; they arrive only through onLoadComplete.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            // An invalid cast here is caught by the inner catch and reported for
                            // this timeline only.
                            var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

                            // ToDictionary runs the value selector at once, so an exception thrown
                            // while calling GetEvents is raised inside this try. The result holds
                            // the events, an empty folder array and null.
                            onLoadComplete(
                                new[] { timeline }.ToDictionary(a => a, _ =>
                                        new DayViewLoadResult(
                                            OutlookCalendarImporter.GetEvents(
                                                outlookCalendarTimeline.OutlookCalendars,
                                                outlookCalendarTimeline.UseCategories,
                                                ()=> _timelineEntityFactory.Create<Group>(timeline),
                                                () => _timelineEntityFactory.Create<Activity>(timeline),
                                                fromLocalTime,
                                                toLocalTime,
                                                _globalAppSettings.GetSnapshot().GetDayStartShift()),
                                            new Folder[0], null)),
                                null);
                        }
                        catch (Exception ex)
                        {
                            ApplicationLog.WriteError(ex);

                            // Reporting a null result together with the exception marks this
                            // timeline as failed. The foreach then carries on with the remaining
                            // timelines.
                            onLoadComplete(
                                new[] {timeline}.ToDictionary(a => a, _ => (DayViewLoadResult) null),
                                ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This catches exceptions escaping the per-timeline handling, for example one
                    // thrown by onLoadComplete inside the inner catch. It reports every key as
                    // failed, including timelines that were already reported.
                    ApplicationLog.WriteError(ex);

                    onLoadComplete(
                        timelinesWithTimestamps.Keys.ToDictionary(a => a, _ => (DayViewLoadResult)null),
                        ex);
                }
            });
        }
    }

}
