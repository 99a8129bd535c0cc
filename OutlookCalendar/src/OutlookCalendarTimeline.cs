/*
 * Timeline subclass that keeps its settings in the base Properties dictionary under fixed keys:
 * the list of selected calendars and a flag for whether categories are used.
 */
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;
using System;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            // If nothing is stored yet, the getter saves a new empty list through the setter. The
            // list it returns is then the stored one, so items added to it are kept.
            get => GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars") ?? (OutlookCalendars = new List<OutlookCalendar>());
            set => Properties["OutlookCalendars"] = value;
        }

        public bool UseCategories
        {
            // A missing value is stored as false on the first read, so later reads find the key
            // already present.
            get => GetPropertyValueOrDefault<bool?>(nameof(UseCategories)) ?? (UseCategories = false);
            set => Properties[nameof(UseCategories)] = value;
        }

        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName) { }
    }
}
