namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    /// <summary>
    /// Names of the timeline properties that the legacy username/password path reads.
    /// </summary>
    public static class LegacyApiConstants
    {
        /// <summary>
        /// Timeline property holding the Exchange username.
        /// </summary>
        public const string TimelinePropertyUsername = "Username";

        /// <summary>
        /// Timeline property holding the Exchange password, as stored (the importer decrypts it).
        /// </summary>
        public const string TimelinePropertyPassword = "Password";
    }
}
