namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Constants used in exchange calendar loader plugin
    /// </summary>
    public class ExchangeCalendarLoaderPluginConstants
    {
        /// <summary>
        /// Type name of source.
        /// </summary>
        public const string SourceTypeName = "ManicTime/ExchangeCalendar";
        /// <summary>
        /// Type name of timeline.
        /// </summary>
        public const string TimelineTypeName = "ManicTime/ExchangeCalendar";
    }
}
