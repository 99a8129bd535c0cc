/*
 * Signs in to Google for each timeline key and reads calendar data with the read-only Calendar
 * scope. Each public method first gets a credential from GetCredentialsAsync, which reuses tokens
 * kept in the file store, and then builds its own CalendarService. GetCalendarEvents loads the
 * colour palette once into CalendarColors, keeps only the requested calendars, and fetches each
 * one's events for the period into a coloured group. GetCalendarList returns every calendar
 * unchecked, with its background colour as a WPF brush.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Shared.Extensions;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Google.Apis.Auth;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        /// <summary>
        /// With fullPath true, keyPath is used as the folder exactly as given; tokens in it are
        /// stored under each timeline key.
        /// </summary>
        private readonly FileDataStore _datastore;
        private readonly String _GoogleAPIClientSecret;
        private readonly String _GoogleAPIClientID;
        /// <summary>
        /// Maps Google colour ids to palette entries; GetCalendarEvents fills it on first use and
        /// then reuses it.
        /// </summary>
        public IDictionary<String, ColorDefinition> CalendarColors { get; set; }

        public GoogleCalendarService(String keyPath)
        {

            _GoogleAPIClientSecret = "YOUR_GOOGLE_CLIENT_SECRET";
            _GoogleAPIClientID = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com";

            _datastore = new FileDataStore(keyPath, fullPath: true);
        }

        public async Task GetColors(String timelineKey)
        {
            Google.Apis.Auth.OAuth2.UserCredential credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);

            CalendarService service = new CalendarService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credentials,
                ApplicationName = "ManicTime",
            });

            var colors = await service.Colors.Get().ExecuteAsync();
            CalendarColors = colors.Calendar;

        }

        public async Task<Google.Apis.Auth.OAuth2.UserCredential> GetCredentialsAsync(String timelineKey, System.Threading.CancellationToken cancellationToken)
        {

            try
            {
                ClientSecrets clientSecrets = new ClientSecrets
                {
                    ClientId = _GoogleAPIClientID,
                    ClientSecret = _GoogleAPIClientSecret
                };

                string[] scopes = { CalendarService.Scope.CalendarReadonly };
                // Uses the stored token for this timeline key if one exists, and otherwise asks
                // the user to sign in and consent in the browser.
                return await GoogleWebAuthorizationBroker
                    .AuthorizeAsync(clientSecrets, scopes, timelineKey, cancellationToken, _datastore)
                    .ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                // An ArgumentException from authorization is rethrown as a plain Exception whose
                // message asks the user to re-add the timeline.
                throw new Exception("Please add remove timeline and add it again, this should happen only once.");
            }
        }

        #region GetCalendarEvents

        public async Task<CalendarGroup[]> GetCalendarEvents(String timelineKey, DateTime from, DateTime to, String[] calendarIds)
        {
            // The palette is fetched only while the property is null, so later calls skip that
            // request.
            if (CalendarColors == null)
                await GetColors(timelineKey);

            Google.Apis.Auth.OAuth2.UserCredential credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);

            CalendarService service = new CalendarService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credentials,
                ApplicationName = "ManicTime",
            });

            // A null calendarIds keeps every calendar, while an empty array keeps none and yields
            // an empty result.
            IEnumerable<CalendarListEntry> calendars =
                (await service.CalendarList.List().ExecuteAsync()).Items
                .Where(a => calendarIds == null || calendarIds.Contains(a.Id));


            var groups = new List<CalendarGroup>();
            foreach (CalendarListEntry calendar in calendars)
            {
                // Events are requested one calendar at a time, in the order the calendar list
                // returns them.
                Events evt = await GetCalendarEvents(service, calendar.Id, from, to);
                var group = new CalendarGroup
                {
                    Id = calendar.Id,
                    Title = calendar.Summary,
                    Color = CalendarColors[calendar.ColorId].Background.ToRgb(),
                    CalendarEvents = evt.Items.Select(CalendarEvent.FromGoogleEvent).ToArray()
                };
                groups.Add(group);
            }

            return groups.ToArray();

        }

        public async Task<Events> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
        {
            var request = service.Events.List(calendarId);
            request.TimeMin = from;
            request.TimeMax = to;
            // Expands recurring events into their single occurrences, so each instance inside the
            // period comes back as its own event.
            request.SingleEvents = true;

            return await request.ExecuteAsync();
        }
        #endregion

        public async Task<GoogleCalendarListItem[]> GetCalendarList(String timelineKey)
        {
            Google.Apis.Auth.OAuth2.UserCredential credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);

            CalendarService service = new CalendarService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credentials,
                ApplicationName = "ManicTime",
            });

            CalendarList calendars = await service.CalendarList.List().ExecuteAsync();

            return calendars.Items.Select(ToGoogleCalendarListItem).ToArray();

        }

        /// <summary>
        /// Splits a packed ARGB int into its channels, for example 0xFF336699 gives A 255, R 0x33,
        /// G 0x66 and B 0x99.
        /// </summary>
        private System.Windows.Media.Color ConvertToWindowsColor(int colorValue)
        {
            System.Drawing.Color c = System.Drawing.Color.FromArgb(colorValue);
            return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        }
        private GoogleCalendarListItem ToGoogleCalendarListItem(CalendarListEntry calendarListEntry)
        {
            // Every calendar starts unchecked, so the wizard begins with nothing selected.
            return new GoogleCalendarListItem
            {
                IsChecked = false,
                Summary = calendarListEntry.Summary,
                Id = calendarListEntry.Id,
                Description = calendarListEntry.Description,
                BackgroundColor = new SolidColorBrush(ConvertToWindowsColor(ColorHelper.ToArgb(calendarListEntry.BackgroundColor))),
            };
        }
    }
}
