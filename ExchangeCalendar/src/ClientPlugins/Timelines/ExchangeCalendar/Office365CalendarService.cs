/*
 * Fetches Office 365 calendar events for a time range from the Outlook REST calendar view, first
 * making sure the shared credentials hold an access token valid for at least five more minutes.
 * When the token is near expiry it runs full authentication if there is no token cache, and a
 * silent refresh otherwise. If a timeline was passed, the new token data is copied onto it, and
 * the timeline is saved through the messaging client. The credentials object is the shared state:
 * the request header is built from it only after any refresh completes.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
  public class Office365CalendarService
  {
    private readonly Office365Authentication m_authenticationService;
    private readonly Office365Credentials m_globCredentials;
    private readonly TimelinesMessageClient m_timelinesMessageClient;

    public Office365CalendarService(Office365Credentials globCredentials,
     Office365Authentication authentication,
     TimelinesMessageClient timelinesMessageClient)
    {
      m_globCredentials = globCredentials;
      m_authenticationService = authentication;
      m_timelinesMessageClient = timelinesMessageClient;
    }

    public async Task<Office365CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
    {
      // Must finish before the next line reads AccessToken, or an expiring token would be sent.
      await SaveTokenIfNeeded(timeline).ConfigureAwait(false);

      var accessToken = new AuthenticationHeaderValue("Bearer", m_globCredentials.AccessToken);
      Office365CalendarItem[] calendarItems;
      using (var client = new HttpClient())
      {
        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        client.DefaultRequestHeaders.Add("odata.maxpagesize", "100");
        client.DefaultRequestHeaders.Authorization = accessToken;

        // The "s" format writes each bound as yyyy-MM-ddTHH:mm:ss with no offset, and events come
        // back ordered by start time.
        var result =
          await
            client.GetAsync(
              $"https://outlook.office365.com/api/v1.0/me/calendarview?startdatetime={from:s}&enddatetime={to:s}&$orderby=Start/DateTime asc")
              .ConfigureAwait(false);
        // The body is read before the status check so a failure message can include the server's
        // reply.
        var json = await result.Content.ReadAsStringAsync().ConfigureAwait(false);
        if (!result.IsSuccessStatusCode)
        {
          throw new Exception(
            $"Error getting calendar data from exchange server ({result.StatusCode}): {json}");
        }
        // The events are taken from the response's "value" array.
        calendarItems = JsonConvert.DeserializeObject<Office365CalendarItem[]>(JToken.Parse(json)["value"].ToString(), JsonSettings.Default);
      }

      return calendarItems;
    }

    private async Task SaveTokenIfNeeded(ExchangeCalendarTimeline timeline)
    {
      var expireDeadline = m_globCredentials.ValidUntilUtc;
      var now = DateTime.UtcNow;
      var deadlineForRefresh = now.AddMinutes(5);
      // Example: if now is 10:00 the cutoff is 10:05, so a token valid until 10:07 is kept and one
      // valid until 10:03 is renewed.
      if (expireDeadline >= deadlineForRefresh)
        return;

      // A null cache means there is no session to refresh silently.
      if (m_globCredentials.SerializedTokenCache == null)
        await m_authenticationService.AuthenticateAsync().ConfigureAwait(false);
      else
        await m_authenticationService.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);

      if (timeline != null)
        SaveTokenToTimeline(timeline);
    }

    private void SaveTokenToTimeline(ExchangeCalendarTimeline timeline)
    {
      timeline.AccessToken = m_globCredentials.AccessToken;
      timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(m_globCredentials.ValidUntilUtc);
      // Each cache element is cast to int for storage on the timeline.
      timeline.SerializedTokenCache = m_globCredentials.SerializedTokenCache.Select(a => (int)a).ToArray();
      timeline.SerializedTokenCacheFormat = m_globCredentials.SerializedTokenCacheFormat;
      // Blocks until the save completes, then keeps the returned timestamp on the timeline.
      var result = m_timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result;
      timeline.Timestamp = result.Timestamp;
    }
  }
}
