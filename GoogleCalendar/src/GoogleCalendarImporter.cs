/*
 * Turns the events that the Google Calendar service returns into activities. It blocks on the
 * asynchronous service call, then creates one group per calendar from its title, color and id, and
 * one activity per kept event that shares that group. Timed events are clipped to the from..to
 * range. All-day events are kept only when they cover that range under the day-start shift, and
 * they are then stretched to from..to and marked active.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    using System;
    using System.Linq;
    using Finkit.ManicTime.Plugins.Activities;
    using Finkit.ManicTime.Plugins.Groups;

    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService _googleCalendarService;
        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
        {
            _googleCalendarService = googleCalendarService;
            _globalAppSettings = globalAppSettings;
        }

        public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
        {
            // .Result blocks the calling thread until the fetch completes, and a failed task
            // surfaces as an AggregateException.
            var calendarGroups = _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result;

            return calendarGroups.SelectMany(a =>
            {
                // A group is created for every calendar, even one whose events are all filtered
                // out.
                var group = createGroup();
                group.DisplayKey = a.Title;
                group.Color = a.Color;
                group.DisplayName = a.Title;
                group.SourceId = a.Id;

                var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();

                return a.CalendarEvents
                    .Where(e => e.IsAllDay == false
                                || (DateTimeHelper.FromUnshiftedDateTime(e.StartTime) <= from.AsStartDate((TimeSpan)dayStartShift) && DateTimeHelper.FromUnshiftedDateTime(e.EndTime) >= to.AsStartDate((TimeSpan)dayStartShift)))
                    .Select(e =>
                    {
                        var activity = createActivity();

                        activity.SourceId = e.Id;
                        // For example, Summary "Standup" with Location "Room 2" gives "Standup
                        // (Room 2)", and an empty location gives just "Standup".
                        activity.DisplayName = e.Summary + (string.IsNullOrEmpty(e.Location) ? "" : " (" + e.Location + ")");
                        activity.AdditionalData = e.Description;
                        activity.Group = group;
                        if (e.IsAllDay)
                        {
                            activity.StartTime = from;
                            activity.EndTime = to;
                            activity.IsActive = true;
                        }
                        else
                        {
                            // For example, an event from 08:00 to 10:00 with from at 09:00 and to
                            // at 17:00 becomes 09:00 to 10:00.
                            activity.StartTime = from > e.StartTime ? from : e.StartTime;
                            activity.EndTime = to < e.EndTime ? to : e.EndTime;
                        }
                        return activity;
                    });
            }).ToArray();
        }
    }
}
