/*
 * Reads from the running Outlook through late-bound COM calls on its MAPI namespace, taking a new
 * session on each call. GetAllCalendarFolders walks every store's folder tree and keeps the
 * folders whose default item type is appointment. GetEvents reopens the chosen folders by entry
 * ID, filters their items to those overlapping the requested period, and turns each one into an
 * Activity under one Group per calendar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Reads calendar folders and appointments from the running Outlook, late-bound.
    /// </summary>
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// Outlook's item-type value for appointments; a folder's DefaultItemType is compared with
        /// it to find calendar folders.
        /// </summary>
        private const int OlAppointmentItem = 1;

        /// <summary>
        /// Gets every calendar folder of the profile.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            dynamic session = GetSession();
            var folders = new List<OutlookCalendarFolder>();
            foreach (dynamic folder in session.Folders)
            {
                AddCalendarFolders(folder, folders);
            }

            return folders;
        }

        /// <summary>
        /// Depth-first: a matching folder is added before its subfolders, and folders that don't
        /// match are still searched, so calendars nested under them are found too.
        /// </summary>
        private static void AddCalendarFolders(dynamic folder, List<OutlookCalendarFolder> folders)
        {
            if (folder.DefaultItemType == OlAppointmentItem)
            {
                folders.Add(new OutlookCalendarFolder { Id = folder.EntryID, Name = folder.Name });
            }

            foreach (dynamic child in folder.Folders)
            {
                AddCalendarFolders(child, folders);
            }
        }

        /// <summary>
        /// Gets the appointments of the chosen calendars that overlap the period, recurring ones as
        /// their occurrences, one group per calendar.
        /// </summary>
        public static Activity[] GetEvents(IEnumerable<OutlookCalendar> calendars, bool useCategories, Func<Group> createGroup,
            Func<Activity> createActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            dynamic session = GetSession();
            var activities = new List<Activity>();

            foreach (var calendar in calendars)
            {
                dynamic folder = session.GetFolderFromID(calendar.OutlookCalendarId);

                var group = createGroup();
                group.Color = calendar.Color;
                group.SourceId = calendar.OutlookCalendarId;
                group.DisplayKey = group.DisplayName = calendar.Name;

                dynamic items = folder.Items;
                // Sorting by Start before IncludeRecurrences is set is what makes Outlook expand
                // recurring appointments into single occurrences; Restrict then limits them to the
                // period.
                items.Sort("[Start]");
                items.IncludeRecurrences = true;
                // Keeps items that start before the end of the period and end after its start,
                // that is, items that overlap it. The dates are written with the "g" format of the
                // current culture.
                dynamic appointments = items.Restrict($"[Start] < '{to:g}' AND [End] > '{from:g}'");

                foreach (dynamic item in appointments)
                {
                    DateTime start = item.Start;
                    DateTime end = item.End;
                    bool allDay = item.AllDayEvent;
                    // An all-day item is kept only when it starts exactly at from shifted by
                    // dayStartShift; any other all-day item that passed the overlap filter is
                    // skipped.
                    if (allDay && start != from.GetShiftedTime(dayStartShift))
                    {
                        continue;
                    }

                    string subject = item.Subject;
                    string location = item.Location;
                    string categories = item.Categories;
                    // Categories are split on commas and semicolons, with blanks dropped; for
                    // example "Red, Blue;" gives Red and Blue.
                    var categoryNames = (categories ?? "").Split(',', ';').Select(c => c.Trim()).Where(c => c.Length > 0).ToArray();

                    var activity = createActivity();
                    activity.SourceId = item.EntryID;
                    // For example, subject "Meeting", location "Room 1" and category Red give
                    // "Meeting at Room 1 [Red]", or "Meeting at Room 1" when useCategories is
                    // false.
                    activity.DisplayName = subject +
                                           (!string.IsNullOrEmpty(location) ? $" at {location}" : "") +
                                           (useCategories && categoryNames.Length > 0 ? $" [{string.Join(", ", categoryNames)}]" : "");
                    activity.AdditionalData = subject;
                    activity.Group = group;

                    // All-day items span the whole requested period and are marked inactive. Timed
                    // items are clipped to the period, so an appointment from 23:00 to 01:00 in a
                    // period starting at 00:00 becomes 00:00 to 01:00.
                    if (allDay)
                    {
                        activity.StartTime = from;
                        activity.EndTime = to;
                        activity.IsActive = false;
                    }
                    else
                    {
                        activity.StartTime = from > start ? from : start;
                        activity.EndTime = to < end ? to : end;
                    }

                    activities.Add(activity);
                }
            }

            return activities.ToArray();
        }

        private static dynamic GetSession()
        {
            // Takes the running Outlook instance by its ProgId and returns its MAPI namespace,
            // which both public methods work on.
            dynamic outlook = MarshalEx.GetActiveObject("Outlook.Application");
            return outlook.GetNamespace("MAPI");
        }
    }
}
