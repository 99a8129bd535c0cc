/*
 * Turns a range of day numbers into calendar activities by asking the importer for each day's
 * events, newest day first and latest-ending event first within a day. The timeline must be a
 * GoogleCalendarTimeline, which supplies the key and the shown calendars.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarActivityFetcher : IActivityFetcher
	{
		private readonly ITimelineEntityFactory _timelineEntityFactory;

		private readonly GoogleCalendarImporter _googleCalendarImporter;

		private readonly GlobalAppSettings _globalAppSettings;

		public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter, GlobalAppSettings globalAppSettings)
		{
			_timelineEntityFactory = timelineEntityFactory;
			_googleCalendarImporter = googleCalendarImporter;
			_globalAppSettings = globalAppSettings;
		}

		public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string? query, bool matchAdditionalData)
		{
			// The shift is read once, when enumeration starts, so every day in this call uses the
			// same day boundaries.
			DayStartShift dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
			// Both ends are included; if startDate is greater than endDate, nothing is yielded.
			// Day i spans from its shifted start to the shifted start of day i + 1.
			for (int i = endDate; i >= startDate; i--)
			{
				// Factories go in as delegates so the importer builds groups and activities bound
				// to this timeline. Any other timeline type throws InvalidCastException here, on
				// the first MoveNext.
				Activity[] activities = _googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)timeline).TimelineKey, () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline), ((GoogleCalendarTimeline)timeline).CalendarsToShow, WindowsDayStartShiftHelper.AsStartDateTime(i, dayStartShift), WindowsDayStartShiftHelper.AsStartDateTime(i + 1, dayStartShift));
				foreach (Activity item in activities.OrderByDescending(a => a.EndTime))
				{
					yield return item;
				}
			}
		}
	}
}
