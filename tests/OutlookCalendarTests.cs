/*
 * Drives an Outlook calendar timeline through ExampleHost, with OutlookStandIn.Application reading
 * its events from data/outlook.json in the test output folder. Each test builds a timeline over
 * two calendars, loads a day view, a wider range or a fetch, and compares the activities as
 * formatted strings. The last test clears the data file to check the error path.
 */
using ClientPlugins.Timelines.OutlookCalendar;
using Example;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.Helpers;

namespace Tests;

public class OutlookCalendarTests
{
    private static readonly DateTime March9 = new(2026, 3, 9), March10 = new(2026, 3, 10);

    private readonly ExampleHost _host = new(Path.GetTempPath());

    /// <summary>
    /// DataFile is static and shared. xUnit builds a new instance for each test, so this resets it
    /// after the test that sets it to null.
    /// </summary>
    public OutlookCalendarTests() =>
        OutlookStandIn.Application.DataFile = Path.Combine(AppContext.BaseDirectory, "data", "outlook.json");

    private OutlookCalendarTimeline Timeline(bool useCategories)
    {
        var timeline = (OutlookCalendarTimeline)_host.Timelines.Create(OutlookCalendarLoaderPlugin.TimelineTypeName, "");
        timeline.UseCategories = useCategories;
        // Activities are grouped by these calendars, so each group's name and color come from
        // here: 255,165,0 prints as ffa500 and 51,153,255 as 3399ff.
        timeline.OutlookCalendars = new List<OutlookCalendar>
        {
            new() { Name = "Calendar", OutlookCalendarId = "cal-work", Color = ColorHelper.RgbValuesToColor(255, 165, 0) },
            new() { Name = "Team calendar", OutlookCalendarId = "cal-team", Color = ColorHelper.RgbValuesToColor(51, 153, 255) },
        };
        return timeline;
    }

    /// <summary>
    /// Formats each activity as day-of-month and time for start and end, then title, group name and
    /// group color as six hex digits, e.g. "09 10:00-09 11:00 Title [Calendar ffa500]".
    /// </summary>
    private static string[] Lines(IEnumerable<Activity> activities) =>
        activities.Select(a => $"{a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm} {a.Title} [{a.Group.DisplayName} {a.Group.Color:x6}]").ToArray();

    [Fact]
    public void DayViewThroughRegisteredLoaderGroupsByCalendarClipsAndTitlesWithCategories()
    {
        // With categories on, they are appended to the title. Release runs 23:00 to 01:00, so it
        // is cut at midnight in the March 9 view and starts at 00:00 in the March 10 view.
        Assert.Equal(new[]
        {
            "09 00:00-10 00:00 Company day [Calendar ffa500]",
            "09 10:00-09 11:00 Weekly sync at Room 3 [Team, Blue] [Calendar ffa500]",
            "09 23:00-10 00:00 Release [Ops] [Calendar ffa500]",
        }, Lines(_host.LoadDayView(Timeline(useCategories: true), March9, March10)));

        Assert.Equal(new[]
        {
            "10 00:00-10 01:00 Release [Calendar ffa500]",
            "10 09:00-10 10:30 Planning at Hall [Team calendar 3399ff]",
        }, Lines(_host.LoadDayView(Timeline(useCategories: false), March10, March10.AddDays(1))));
    }

    [Fact]
    public void FetchThroughRegisteredFetcherGoesFromLastDayBackEachByEndDescending()
    {
        var activities = _host.Fetch(Timeline(useCategories: false), DateOnly.FromDateTime(March9), DateOnly.FromDateTime(March10));

        Assert.Equal(new[]
        {
            "10 09:00-10 10:30 Planning at Hall [Team calendar 3399ff]",
            "10 00:00-10 01:00 Release [Calendar ffa500]",
            "09 00:00-10 00:00 Company day [Calendar ffa500]",
            "09 23:00-10 00:00 Release [Calendar ffa500]",
            "09 10:00-09 11:00 Weekly sync at Room 3 [Calendar ffa500]",
        }, Lines(activities));
    }

    [Fact]
    public void RangeKeepsEveryOccurrenceInItAndDropsAllDayEventsNotStartingIt()
    {
        // Over March 3 to April 1, the weekly sync appears on the 9th, 16th, 23rd and 30th.
        // Release keeps its full 23:00 to 01:00 span, and Company day is absent.
        var activities = _host.LoadDayView(Timeline(useCategories: false), new DateTime(2026, 3, 3), new DateTime(2026, 4, 1));

        Assert.Equal(new[]
        {
            "09 10:00-09 11:00 Weekly sync at Room 3 [Calendar ffa500]",
            "09 23:00-10 01:00 Release [Calendar ffa500]",
            "16 10:00-16 11:00 Weekly sync at Room 3 [Calendar ffa500]",
            "23 10:00-23 11:00 Weekly sync at Room 3 [Calendar ffa500]",
            "30 10:00-30 11:00 Weekly sync at Room 3 [Calendar ffa500]",
            "10 09:00-10 10:30 Planning at Hall [Team calendar 3399ff]",
        }, Lines(activities));
    }

    [Fact]
    public void CalendarFoldersAreFoundAtEveryLevel()
    {
        Assert.Equal(new[] { "cal-work Calendar", "cal-birthdays Birthdays", "cal-team Team calendar" },
            OutlookCalendarImporter.GetAllCalendarFolders().Select(f => $"{f.Id} {f.Name}"));
    }

    [Fact]
    public void DayViewReportsOutlookNotRunningThroughItsCallback()
    {
        OutlookStandIn.Application.DataFile = null;

        var error = Assert.ThrowsAny<Exception>(() => _host.LoadDayView(Timeline(useCategories: true), March9, March10));

        // The unchecked cast is needed because 0x800401E3 is above int.MaxValue, and HResult is a
        // signed int.
        Assert.Equal(unchecked((int)0x800401E3), error.HResult);
    }
}
