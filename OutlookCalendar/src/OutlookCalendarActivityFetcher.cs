/*
 * Yields calendar events as activities for a timeline, one day at a time. It starts at endDate and
 * walks back to startDate. For each day it asks OutlookCalendarImporter for that day's events and
 * orders them by end time, latest first. Because the method uses yield, the importer is only
 * called for a day when the caller reads past the previous day's events.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Time;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GlobalAppSettings _globalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // The shift is read once, so every day in this enumeration uses the same day
            // boundaries.
            var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
            // Walking backwards returns the newest day first; for example, startDate 10 and
            // endDate 12 visits days 12, 11, 10. If endDate is before startDate, nothing is
            // yielded.
            for (var day = endDate; day >= startDate; day--)
            {
                // Each window runs from this day's shifted start to the next day's shifted start.
                // The casts throw if the timeline is not an OutlookCalendarTimeline.
                foreach (var activity in OutlookCalendarImporter.GetEvents(
                    ((OutlookCalendarTimeline)timeline).OutlookCalendars,
                    ((OutlookCalendarTimeline) timeline).UseCategories,
                    () => _timelineEntityFactory.Create<Group>(timeline),
                    () => _timelineEntityFactory.Create<Activity>(timeline),
                    day.AsStartDateTime(dayStartShift),
                    (day + 1).AsStartDateTime(dayStartShift),
                    dayStartShift)
                    .OrderByDescending(a => a.EndTime))
                {
                    yield return activity;
                }
            }
        }
    }
}
