/*
 * Holds the current Office 365 access token, its UTC expiry, the account email and the serialized
 * token cache with its format label, shared with Office365Authentication. Values come from an MSAL
 * AuthenticationResult or from saved timeline options, and the private setters limit changes to
 * these constructors and methods.
 */
using System.Linq;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    using System;

    public class Office365Credentials
    {
        internal DateTimeOffset ValidUntilUtc { get; private set; }

        internal string AccessToken { get; private set; }

        internal string Email { get; private set; }

        internal byte[] SerializedTokenCache { get; private set; }

        internal string SerializedTokenCacheFormat { get; private set; }

        /// <summary>
        /// SerializedTokenCacheFormat is not set here, so it stays null.
        /// </summary>
        public Office365Credentials(DateTimeOffset validUntilUtc, string accessToken, string email, byte[] serializedTokenCache)
        {
            ValidUntilUtc = validUntilUtc;
            Email = email;
            SerializedTokenCache = serializedTokenCache;
            AccessToken = accessToken;
        }

        public Office365Credentials()
        {
        }

        public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache, string serializedTokenCacheFormat)
        {
            // Converted to UTC so the stored expiry does not carry the local offset.
            ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
            AccessToken = authResult.AccessToken;
            Email = authResult.Account.Username;
            SerializedTokenCache = serializedTokenCache;
            SerializedTokenCacheFormat = serializedTokenCacheFormat;
        }

        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            try
            {
                ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
            }
            catch (FormatException)
            {
                // An unparseable date becomes the earliest possible DateTimeOffset.
                ValidUntilUtc = DateTimeOffset.MinValue;
            }

            // Email is not restored from the timeline, so it keeps its previous value.
            AccessToken = timeline.AccessToken;
            // Each stored element is converted with an explicit byte cast, which in the default
            // unchecked context keeps only the low 8 bits.
            SerializedTokenCache = timeline.SerializedTokenCache.Select(a => (byte)a).ToArray();
            SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
        }
    }
}
