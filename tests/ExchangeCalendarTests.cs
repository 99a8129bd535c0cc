using ClientPlugins.Timelines.ExchangeCalendar;
using Example;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;

namespace Tests;

public class ExchangeCalendarTests
{
    private static readonly DateTime March5 = new(2026, 3, 5), March6 = new(2026, 3, 6);

    private readonly ExampleHost _host;

    public ExchangeCalendarTests()
    {
        StandIn.Start();
        _host = new ExampleHost(Path.GetTempPath());
    }

    private Timeline Timeline(string accessToken)
    {
        var timeline = (ExchangeCalendarTimeline)_host.Timelines.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, "");
        if (accessToken != null)
        {
            timeline.AccessToken = accessToken;
            // A validity far in the future keeps the given token unexpired for the whole run.
            timeline.ValidUntilUtc = "2099-01-01T00:00:00Z";
            timeline.SerializedTokenCache = Array.Empty<int>();
        }
        return timeline;
    }

    private static string[] Lines(IEnumerable<Activity> activities) =>
        activities.Select(a => $"{a.StartTime:dd HH:mm:ss}-{a.EndTime:dd HH:mm:ss} {a.Title}").ToArray();

    [Fact]
    public void DayViewThroughRegisteredLoaderClipsToTheDayAndKeepsOnlyAllDayEventsStartingIt()
    {
        // The request covers 08:00 to 18:00, yet the night shift from midnight is expected. The
        // result spans the whole day, and the holiday, which the fetch shows lasting two days, is
        // cut to end at 06 00:00.
        var activities = _host.LoadDayView(Timeline("o365-token"), March5.AddHours(8), March5.AddHours(18));

        Assert.Equal(new[]
        {
            "05 00:00:00-05 02:00:00 Night shift at Plant [Ops, Late]",
            "05 00:00:00-06 00:00:00 Holiday",
            "05 09:00:00-05 09:30:00 Standup at Room 1 [Team]",
            "05 12:00:00-05 12:00:00 Reminder",
        }, Lines(activities));
        Assert.All(activities, a => Assert.Equal("Exchange Calendar", a.Group.DisplayName));
        // activities[1] is the clipped holiday, which is expected to be inactive.
        Assert.False(activities[1].IsActive);
    }

    [Fact]
    public void FetchThroughRegisteredFetcherOrdersByEndAndGivesZeroLengthEventsOneSecond()
    {
        // Fetched for March 5 to 6, the holiday keeps both days, and the zero-length 12:00
        // reminder ends at 12:00:01. The order follows the end times: 02:00, 09:30, 12:00:01,
        // 15:00 on the 6th, then 00:00 on the 7th.
        var activities = _host.Fetch(Timeline("o365-token"), DateOnly.FromDateTime(March5), DateOnly.FromDateTime(March6));

        Assert.Equal(new[]
        {
            "05 00:00:00-05 02:00:00 Night shift at Plant [Ops, Late]",
            "05 09:00:00-05 09:30:00 Standup at Room 1 [Team]",
            "05 12:00:00-05 12:00:01 Reminder (Effective Past)",
            "06 14:00:00-06 15:00:00 Review at Room 2",
            "05 00:00:00-07 00:00:00 Holiday",
        }, Lines(activities));
        // activities[1] is the standup, whose DataKey carries its event id.
        Assert.Equal("e1", activities[1].DataKey);
    }

    [Fact]
    public void MissingOrRejectedTokenReportsItsError()
    {
        var noToken = Assert.ThrowsAny<Exception>(() => _host.LoadDayView(Timeline(null), March5, March5));
        Assert.Equal("Only Microsoft 365 'Global' region accounts are supported.", noToken.Message);

        var rejected = Assert.ThrowsAny<Exception>(() => _host.LoadDayView(Timeline("wrong-token"), March5, March5));
        // The rejection arrives wrapped, so its message is read from the innermost exception.
        Assert.StartsWith("Error getting calendar data from exchange server (Unauthorized):", rejected.GetBaseException().Message);
    }

    [Fact]
    public void TimelineWithUsernameAndPasswordTakesTheLegacyPathWithItsPassword()
    {
        var timeline = (ExchangeCalendarTimeline)Timeline(null);
        timeline.Properties["Username"] = "ann@example.com";
        timeline.Properties["Password"] = "sealed";
        string decrypted = null;

        // The callback records what the importer hands it for decryption. Asserting "sealed" shows
        // the stored Password property reaches it before the call fails.
        var legacy = Assert.ThrowsAny<Exception>(() => ExchangeCalendarImporter.GetEvents(timeline, () => null, () => null,
            March5, March6, null, password => decrypted = password, TimeSpan.Zero));

        Assert.Equal("sealed", decrypted);
        Assert.IsType<NotSupportedException>(legacy.GetBaseException()); // the legacy path's constants are hidden
    }
}
