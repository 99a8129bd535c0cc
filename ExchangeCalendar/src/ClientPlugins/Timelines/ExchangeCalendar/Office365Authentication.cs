/*
 * Obtains Microsoft Graph access tokens through MSAL as a public client, either by interactive
 * sign-in or silently from a stored token cache, and writes each result into the shared
 * Office365Credentials object. The serialized cache moves through _serializedTokenCache:
 * RefreshTokenSilentlyAsync loads it from the credentials, OnBeforeAccess hands it to MSAL,
 * OnAfterAccess captures the updated cache, and SetGlobalCredentials stores it back. A new client
 * application is built on every call, so these bytes are the only cache kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Authentication
    {
        private readonly Office365Credentials _globalCredentials;
        /// <summary>
        /// Serialized MSAL token cache carried between calls; null means there is nothing to load.
        /// It is refilled from the credentials before each refresh and overwritten by OnAfterAccess
        /// whenever MSAL changes its cache.
        /// </summary>
        private byte[] _serializedTokenCache;

        /// <summary>
        /// Format label saved with the cache bytes; it matches SerializeMsalV3 in OnAfterAccess.
        /// </summary>
        private const string SerializedTokenCacheFormat = "MsalV3";

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            _globalCredentials = globalCredentials;
        }

        public async Task AuthenticateAsync()
        {
            IPublicClientApplication msalPublicClient = PublicClientApplicationBuilder.Create("5ba5e9af-3028-4eee-a196-971b275a5bec")
                .WithRedirectUri("http://localhost:55123/")
                .Build();

            // Only the after-access hook is registered, so interactive sign-in starts from an
            // empty in-memory cache and, if MSAL changes it, the new cache replaces
            // _serializedTokenCache.
            msalPublicClient.UserTokenCache.SetAfterAccess(OnAfterAccess);
            AuthenticationResult authResult = await msalPublicClient
                .AcquireTokenInteractive(new[] { "https://graph.microsoft.com/.default" })
                .ExecuteAsync();

            // The field is read after the await, so it holds what OnAfterAccess captured during
            // sign-in, or the earlier bytes if the cache did not change.
            _globalCredentials.SetGlobalCredentials(authResult, _serializedTokenCache, SerializedTokenCacheFormat);
        }

        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
        {
            try
            {
                // Must run before either branch, because the silent path deserializes this field
                // in OnBeforeAccess and the interactive path writes it back as is when MSAL
                // reports no change.
                _serializedTokenCache = _globalCredentials.SerializedTokenCache;

                if (shouldAuthenticate)
                {
                    await AuthenticateAsync().ConfigureAwait(false);
                    return;
                }

                IPublicClientApplication msalPublicClient = PublicClientApplicationBuilder.Create("5ba5e9af-3028-4eee-a196-971b275a5bec")
                                                                                          .WithRedirectUri("http://localhost:55123/")
                                                                                          .Build();

                msalPublicClient.UserTokenCache.SetBeforeAccess(OnBeforeAccess);
                msalPublicClient.UserTokenCache.SetAfterAccess(OnAfterAccess);
                // Accounts come from the cache loaded in OnBeforeAccess; FirstOrDefault yields
                // null when that cache holds no account.
                IEnumerable<IAccount> accounts = await msalPublicClient.GetAccountsAsync().ConfigureAwait(false);
                AuthenticationResult authResult = await msalPublicClient
                    .AcquireTokenSilent(new[] { "https://graph.microsoft.com/.default" }, accounts.FirstOrDefault())
                    .ExecuteAsync();
                _globalCredentials.SetGlobalCredentials(authResult, _serializedTokenCache, SerializedTokenCacheFormat);
            }
            catch (MsalUiRequiredException)
            {
                // Silent acquisition that needs user interaction falls back to interactive
                // sign-in; an exception thrown here leaves the method, unlike the errors logged
                // below.
                await AuthenticateAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any other failure is logged and swallowed, leaving the credentials unchanged.
                ApplicationLog.WriteError(ex);
            }
        }

        // This happens before the authentication library checks the in-memory cache of the token adapter.
        private void OnBeforeAccess(TokenCacheNotificationArgs args)
        {
            // Ignore errors that can occur in case the token cache format is MsalV3 or AdalV3 and 
            // we are trying to deserialize it with different deserializer (this will throw an exception).
            if (_serializedTokenCache != null)
            {
                try
                {
                    // shouldClearExistingCache false merges these bytes into whatever MSAL already
                    // holds in memory.
                    args.TokenCache.DeserializeMsalV3(_serializedTokenCache, shouldClearExistingCache: false);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    try
                    {
                        // Second try for caches stored in ADAL format; if both fail, MSAL keeps
                        // its in-memory cache without these bytes.
                        args.TokenCache.DeserializeAdalV3(_serializedTokenCache);
                    }
                    catch (Exception ex2)
                    {
                        ApplicationLog.WriteError(ex2);
                    }
                }
            }
        }

        // This happens after the authentication library updates its in-memory cache. If the
        // cache HasStateChanged it means something has been added to the cache and we want to serialize it.
        private void OnAfterAccess(TokenCacheNotificationArgs args)
        {
            if (args.HasStateChanged)
            {
                // Always serialized as MsalV3, so after any change the stored bytes match
                // SerializedTokenCacheFormat even if they were loaded as ADAL.
                _serializedTokenCache = args.TokenCache.SerializeMsalV3();
            }
        }
    }
}
