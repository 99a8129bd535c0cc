/*
 * Turns calendar events fetched for an Exchange calendar timeline into timeline activities for a
 * requested day range. Enumerate first copies the timeline's access token into shared global
 * credentials when one is set. It then asks ExchangeCalendarImporter for events bounded using the
 * day-start shift, orders them by end time, and copies each one into a fresh activity placed in a
 * single group. Events whose end is not after their start are replaced by one-second activities
 * made by _ipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Calendars;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _ipe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials,
            Office365CalendarService office365CalenderService, IPE ipe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _ipe = ipe;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Because the method uses yield return, no credentials are set and nothing is fetched
        /// until the caller starts enumerating the result.
        /// </summary>
        public IEnumerable<Activity> Enumerate(
            Timeline timeline,
            int startDate,
            int endDate,
            string query,
            bool matchAdditionalData)
        {
            // The cast throws InvalidCastException for any timeline that is not an
            // ExchangeCalendarTimeline.
            var exchangeTimeline = (ExchangeCalendarTimeline)timeline;
            // Without a token the global credentials are left as they were, so whatever was set
            // before is used for this fetch.
            if (exchangeTimeline.AccessToken != null)
                _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);
            var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
            // Converting endDate + 1 to a start time makes the upper bound the start of the day
            // after endDate, so startDate 10 and endDate 12 request days 10 through 12; passwords
            // are passed through unchanged.
            var activities = ExchangeCalendarImporter.GetEvents(exchangeTimeline,
                () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline),
                startDate.AsStartDateTime(dayStartShift), (endDate + 1).AsStartDateTime(dayStartShift),
                _office365CalenderService, password => password, dayStartShift);
            var sortedActivities = activities.OrderBy(activity => activity.EndTime);

            // Every yielded activity shares this group: the timeline's first group if it has any,
            // otherwise a newly created one.
            var workItemGroup = (timeline.Groups.Count > 0) ? timeline.Groups[0] : _timelineEntityFactory.Create<Group>(timeline);

            foreach (var activity in sortedActivities)
            {
                var eventActivity = _timelineEntityFactory.Create<Activity>(timeline);

                eventActivity.StartTime = activity.StartTime;
                eventActivity.EndTime = activity.EndTime;
                eventActivity.Duration = activity.EndTime - activity.StartTime;
                eventActivity.Title = activity.DisplayName ?? String.Empty;
                eventActivity.Tooltip = activity.AdditionalData;
                eventActivity.Group = workItemGroup;
                eventActivity.DataKey = activity.SourceId;

                eventActivity.StringValues.Add(CalendarRecord.SubjectField, activity.DisplayName ?? String.Empty, true);
                // The calendar name comes from the group the importer gave the source event, not
                // from workItemGroup.
                eventActivity.StringValues.Add(CalendarRecord.CalendarNameField, activity.Group.DisplayName, true);

                eventActivity.Categories.Add(timeline.Name, true);

                // Zero-length or inverted events, for example start and end both at 09:00, take
                // the else branch and become a one-second activity starting at the event start,
                // titled with " (Effective Past)" appended and carrying the source id under
                // "DataKey".
                if (eventActivity.EndTime > eventActivity.StartTime)
                {
                    yield return eventActivity;
                }
                else
                {
                    yield return _ipe.Create((ActivityTimelineBase)timeline, activity.StartTime, activity.StartTime.AddSeconds(1),
                        title: activity.DisplayName + " (Effective Past)",
                        stringValues: new []{("DataKey", activity.SourceId)});
                }
            }
        }
    }
}
