using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Exchange calendar timeline.
    /// </summary>
    public class ExchangeCalendarTimeline : Timeline
    {
        /// <summary>
        /// Color of activities send to the mt client.
        /// </summary>
        public int Color
        {
            get => GetPropertyValueOrDefault<int>("Color");
            set => Properties["Color"] = value;
        }

        /// <summary>
        /// Access token.
        /// </summary>
        public string AccessToken
        {
            get => GetPropertyValueOrDefault<string>("AccessToken");
            set => Properties["AccessToken"] = value;
        }

        /// <summary>
        /// Cache which contains serialized information needed for handling token refreshes silently.
        /// </summary>
        public int[] SerializedTokenCache
        {
            get => GetPropertyValueOrDefault<int[]>("SerializedTokenCache");
            set => Properties["SerializedTokenCache"] = value;
        }

        /// <summary>
        /// The date for when the token will become invalid in UTC.
        /// </summary>
        public string ValidUntilUtc
        {
            get => GetPropertyValueOrDefault<string>(nameof(ValidUntilUtc));
            set => Properties[nameof(ValidUntilUtc)] = value;
        }

        /// <summary>
        /// The data format of the serialized token cache.
        /// </summary>
        public string SerializedTokenCacheFormat
        {
            get => GetPropertyValueOrDefault<string>("SerializedTokenCacheFormat");
            set => Properties["SerializedTokenCacheFormat"] = value;
        }

        /// <summary>
        /// Id of the designated calendar.
        /// </summary>
        public string ExchangeCalendarId
        {
            get => GetPropertyValueOrDefault<string>("ExchangeCalendarId");
            set => Properties["ExchangeCalendarId"] = value;
        }

        /// <summary>
        /// Creates a new timeline and sets required timeline parameters.
        /// </summary>
        /// <param name="timelineType">Type of timeline.</param>
        /// <param name="typeName">Name of type.</param>
        /// <param name="genericTypeName">Name of generic typeName.</param>
        /// <param name="getDefaultDisplayName">Default display name.</param>
        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType,
                typeName,
                genericTypeName,
                getDefaultDisplayName)
        {
        }
    }
}
