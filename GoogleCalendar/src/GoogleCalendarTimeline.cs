/*
 * Adds two settings to the Timeline base, a group color and a list of calendar names, kept in the
 * base's Properties store under string keys rather than in fields.
 */
using Finkit.ManicTime.Plugins.Timelines;
using System;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        /// <summary>
        /// The getter and setter share one key string, so renaming it in only one place would make
        /// reads miss the stored value.
        /// </summary>
        public int GroupColor
        {
            get => GetPropertyValueOrDefault<int>("GroupColor");
            set => Properties["GroupColor"] = value;
        }
        public string[] CalendarsToShow
        {
            get => GetPropertyValueOrDefault<string[]>("CalendarsToShow");
            set => Properties["CalendarsToShow"] = value;
        }
        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
