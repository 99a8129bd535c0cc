using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Calendars;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Helpers;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _iIpe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials,
            Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _iIpe = iIpe;
            _globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(
            Timeline timeline,
            int startDate,
            int endDate,
            string query,
            bool matchAdditionalData)
        {
            var activities = _office365CalenderService.GetActivities(timeline, startDate, endDate, null, 0);
            var sortedActivities = activities.OrderBy(activity => activity.EndTime);

            var workItemGroup = (timeline.Groups.Count > 0) ? timeline.Groups[0] : _timelineEntityFactory.Create<Group>(timeline);

            var categoryName = (_office365CalenderService.Category != null) ? _office365CalenderService.Category.Name : null;

            foreach (var activity in sortedActivities)
            {
                var eventActivity = _timelineEntityFactory.Create<Activity>(timeline);

                eventActivity.StartTime = activity.StartTime;
                eventActivity.EndTime = activity.EndTime;
                eventActivity.Duration = activity.EndTime - activity.StartTime;
                eventActivity.Title = activity.Title ?? String.Empty;
                eventActivity.Tooltip = activity.Tooltip;
                eventActivity.Group = workItemGroup;
                eventActivity.DataKey = activity.Key;

                eventActivity.StringValues.Add(CalendarRecord.SubjectField, activity.Title ?? String.Empty, true);
                eventActivity.StringValues.Add(CalendarRecord.AttendeesField, activity.Attendees, true);
                eventActivity.StringValues.Add(CalendarRecord.CalendarNameField, activity.Category, true);

                eventActivity.Categories.Add(categoryName ?? timeline.Name, true);

                if (eventActivity.EndTime > eventActivity.StartTime)
                {
                    eventActivity.StringValues.Add(CalendarRecord.CalendarItemUrlField, activity.OneNoteAppLink, false);
                    eventActivity.StringValues.Add(CalendarRecord.IsUserAgentField, activity.IsUserAgent.ToString(), false);

                    yield return eventActivity;
                }
                else
                {
                    yield return _iIpe.Create((ActivityTimelineBase)timeline, activity.StartTime, activity.StartTime.AddSeconds(1),
                        title: activity.Title + " (Effective Past)",
                        stringValues: new []{("DataKey", activity.Key)});
                }
            }
        }
    }
}
