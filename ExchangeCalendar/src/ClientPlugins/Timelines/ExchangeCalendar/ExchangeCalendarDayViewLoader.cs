/*
 * Loads Exchange calendar events for the day view on a background work item and reports them
 * through a callback. The requested range is widened to whole days, from the start of
 * fromLocalTime's day to the end of toLocalTime's day. Each timeline is fetched in turn after its
 * token, if any, is copied into the global credentials. The callback runs once per timeline with a
 * dictionary that holds that timeline's result and null for all the others. An exception stops the
 * loop and triggers one final callback whose dictionary is all null, carrying the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Calendars;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Time;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _ipe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials,
            Office365CalendarService office365CalenderService, IPE ipe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _ipe = ipe;
            _globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // The work runs on a queued thread, so BeginLoad returns at once and onLoadComplete is
            // invoked from that thread.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                var start = new Day(fromLocalTime).Start;
                var end = new Day(toLocalTime).End;

                var timelines = timelinesWithTimestamps.Keys;

                try
                {
                    foreach (var timeline in timelines)
                    {
                        var exchangeTimeline = (ExchangeCalendarTimeline)timeline;
                        if (exchangeTimeline.AccessToken != null)
                            _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);
                        var activities = ExchangeCalendarImporter.GetEvents(exchangeTimeline,
                            () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline),
                            start, end, _office365CalenderService, password => password, _globalAppSettings.GetSnapshot().GetDayStartShift());
                        // No folders are returned; ToArray materialises the activities here, so
                        // any failure while fetching is raised inside the try block.
                        var loadResult = new DayViewLoadResult(activities.ToArray(), new Folder[0], null);
                        // A new dictionary is built for each timeline, so dictionaries passed to
                        // earlier callbacks are not changed by later ones.
                        var dayViewLoadResultDictionary = timelines.ToDictionary(a => a, a => (DayViewLoadResult)null);
                        dayViewLoadResultDictionary[timeline] = loadResult;
                        onLoadComplete(dayViewLoadResultDictionary, null);
                    }
                }
                catch (Exception ex)
                {
                    // Results already reported for earlier timelines stay with their earlier
                    // callbacks; this one nulls every entry, so the receiver sees no results
                    // alongside the exception.
                    var dayViewLoadResultDictionary = timelines.ToDictionary(a => a, a => (DayViewLoadResult)null);
                    onLoadComplete(dayViewLoadResultDictionary, ex);
                }
            });
        }
    }
}
