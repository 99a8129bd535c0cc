/*
 * Fetches calendar items for a timeline over a time window and turns them into activities.
 * GetEvents picks the backend from the timeline. If its properties hold both a stored password and
 * a username, it uses the legacy Exchange service with the decrypted password. Otherwise, if the
 * timeline has an access token, it uses the Office 365 service. If neither is present, it throws.
 * Both ConvertToTimeEvents overloads follow the same steps: create one shared group, skip all-day
 * items that do not start at the shifted start of from, and clip timed items to the from–to
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Exchange365WS;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Functionality for import calendar items for user and set it to timelines.
    /// </summary>
    public static class ExchangeCalendarImporter
    {
        /// <summary>
        /// Gets exchange calendar events for user in selected timeline from selected time period.
        /// </summary>
        /// <param name="timeline">Timeline for which the events are imported.</param>
        /// <param name="getNewGroup">Group for new activity.</param>
        /// <param name="getNewActivity">New activity.</param>
        /// <param name="from">Start time of imported events.</param>
        /// <param name="to">End time of imported events.</param>
        /// <param name="office365CalenderService">Office 365 calender service.</param>
        /// <param name="decryptPassword">Password decryption function.</param>
        /// <param name="dayStartShift">Day start shift time.</param>
        /// <returns>Array of imported activities.</returns>
        public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Group> getNewGroup,
            Func<Activity> getNewActivity, DateTime from, DateTime to, Office365CalendarService office365CalenderService,
            Func<string, string> decryptPassword, TimeSpan dayStartShift)
        {
            // Stored username and password take precedence over an access token, and both must be
            // present. If only one exists, control falls through to the token check. The stored
            // values are cast to string, so a non-string property value would throw
            // InvalidCastException.
            if (timeline.Properties.TryGetValue(LegacyApiConstants.TimelinePropertyPassword, out object storedPassword)
                && timeline.Properties.TryGetValue(LegacyApiConstants.TimelinePropertyUsername, out object username))
            {
                IEnumerable<CalendarItemType> calendarItems = ExchangeCalendarService.GetCalendarItems(
                    (string)username,
                    decryptPassword((string)storedPassword),
                    from,
                    to);

                // ToArray materializes the enumerable because the conversion extension is defined
                // on arrays, not sequences.
                return calendarItems.ToArray().ConvertToTimeEvents(getNewActivity, getNewGroup, from, to, dayStartShift);
            }

            if (timeline.AccessToken != null)
            {
                // Result blocks the calling thread until the asynchronous fetch completes. Any
                // failure surfaces wrapped in an AggregateException.
                Office365CalendarItem[] calendarItems = office365CalenderService.GetCalendarItems(from, to, timeline).Result;
                
                return calendarItems.ConvertToTimeEvents(getNewActivity, getNewGroup, from, to, dayStartShift);
            }

            // Reached only when the timeline has neither the legacy credential pair nor an access
            // token.
            throw new Exception("Only Microsoft 365 'Global' region accounts are supported.");
        }

        /// <summary>
        /// Converts exchange items to activities.
        /// </summary>
        /// <param name="exchangeItems">Array of exchange items to convert.</param>
        /// <param name="from">Timeline from time.</param>
        /// <param name="getNewActivity">Function that creates new activity.</param>
        /// <param name="getNewGroup">Function that creates group for new activity.</param>
        /// <param name="to">Timeline to time.</param>
        /// <param name="dayStartShift">Day start shift time.</param>
        /// <returns>Activities.</returns>
        private static Activity[] ConvertToTimeEvents(this CalendarItemType[] exchangeItems, Func<Activity> getNewActivity, 
            Func<Group> getNewGroup, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            List<Activity> activities = new List<Activity>();

            // One group is created per call, before the loop, and shared by every activity in the
            // result. The group factory is therefore invoked even when there are no items.
            Group group = getNewGroup();
            group.Color = ColorHelper.RgbValuesToColor(0x99, 0x68, 0xA1);
            group.SourceId = "Exchange Calendar";
            group.DisplayKey = group.DisplayName = "Exchange Calendar";

            for (int i = 0; i < exchangeItems.Length; i += 1)
            {
                CalendarItemType item = exchangeItems[i];

                // An all-day item is kept only when its start, converted to local time, equals
                // from shifted by dayStartShift. All other all-day items in the fetched range are
                // dropped.
                if (item.IsAllDayEvent && item.Start.ToLocalTime() != from.GetShiftedTime(dayStartShift))
                {
                    continue;
                }

                Activity activity = getNewActivity();
                activity.SourceId = item.ItemId.Id;
                // The display name is the subject plus an optional location and categories. For
                // example, Subject "Sync", Location "Room 2" and Categories ["A","B"] give "Sync
                // at Room 2 [A, B]". With no location and null categories it is just "Sync".
                activity.DisplayName = item.Subject +
                                       (!string.IsNullOrEmpty(item.Location) ? $" at {item.Location}" : "") +
                                       (item.Categories != null && item.Categories.Length > 0
                                           ? $" [{string.Join(", ", item.Categories)}]"
                                           : "");
                // AdditionalData keeps the bare subject, without the location and category
                // suffixes added to the display name.
                activity.AdditionalData = item.Subject;
                activity.Group = group;

                if (item.IsAllDayEvent)
                {
                    // An all-day item covers the whole requested window rather than its own times,
                    // and is marked inactive.
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    // The item's local times are clipped to the window. With from 09:00, to 17:00
                    // and an item from 08:00 to 10:00, the activity runs from 09:00 to 10:00.
                    activity.StartTime = from > item.Start.ToLocalTime() ? from : item.Start.ToLocalTime();
                    activity.EndTime = to < item.End.ToLocalTime() ? to : item.End.ToLocalTime();
                }

                activities.Add(activity);
            }

            return activities.ToArray();
        }

        /// <summary>
        /// Mirrors the legacy overload for Office 365 items. item.location must be non-null here,
        /// because its displayName is read directly.
        /// </summary>
        private static Activity[] ConvertToTimeEvents(this Office365CalendarItem[] exchangeItems, Func<Activity> getNewActivity, 
            Func<Group> getNewGroup, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            List<Activity> activities = new List<Activity>();

            Group group = getNewGroup();
            group.Color = ColorHelper.RgbValuesToColor(0x99, 0x68, 0xA1);
            group.SourceId = "Exchange Calendar";
            group.DisplayKey = group.DisplayName = "Exchange Calendar";

            for (int i = 0; i < exchangeItems.Length; i += 1)
            {
                Office365CalendarItem item = exchangeItems[i];

                // Unlike the timed branch below, this comparison uses start.dateTime as returned,
                // without converting it to local time.
                if (item.isAllDay && from.GetShiftedTime(dayStartShift) != item.start.dateTime)
                {
                    continue;
                }

                Activity activity = getNewActivity();
                activity.SourceId = item.id;
                activity.DisplayName = item.subject + (!string.IsNullOrEmpty(item.location.displayName) 
                                           ? $" at {item.location.displayName}" 
                                           : "") + (item.categories != null && item.categories.Count > 0 
                                           ? $" [{string.Join(", ", item.categories)}]" 
                                           : "");
                activity.AdditionalData = item.subject;
                activity.Group = group;
                
                if (item.isAllDay)
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    // Same clipping as the legacy overload, applied after converting the Office
                    // 365 start and end to local time.
                    activity.StartTime = from > item.start.dateTime.ToLocalTime() ? from : item.start.dateTime.ToLocalTime();
                    activity.EndTime = to < item.end.dateTime.ToLocalTime() ? to : item.end.dateTime.ToLocalTime();
                }

                activities.Add(activity);
            }

            return activities.ToArray();
        }
    }
}
