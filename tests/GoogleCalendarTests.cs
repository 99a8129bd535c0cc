using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Example;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins.Activities;

namespace Tests;

public class GoogleCalendarTests
{
    private static readonly DateTime March5 = new(2026, 3, 5), March6 = new(2026, 3, 6), March7 = new(2026, 3, 7);
    private static readonly string[] Chosen = { "work@example.com", "home@example.com" };

    private readonly string _contentRoot = Directory.CreateTempSubdirectory().FullName;
    private readonly ExampleHost _host;

    public GoogleCalendarTests()
    {
        StandIn.Start();
        _host = new ExampleHost(_contentRoot);
    }

    /// <summary>A timeline whose key has a token file in the plug-in's content folder, as sign-in leaves it.</summary>
    private GoogleCalendarTimeline Timeline(string[] calendars, string accessToken = "g-token", string issuedUtc = "2026-01-01T00:00:00Z",
        string refreshToken = "g-refresh")
    {
        var timeline = (GoogleCalendarTimeline)_host.Timelines.Create(GoogleCalendarLoaderPlugin.TimelineTypeName, "");
        timeline.TimelineKey = Guid.NewGuid().ToString();
        timeline.CalendarsToShow = calendars;
        // expires_in counts 3600 seconds from IssuedUtc, so an old issue time makes the stored
        // token expired.
        File.WriteAllText(TokenFile(timeline.TimelineKey),
            $$"""{"access_token":"{{accessToken}}","token_type":"Bearer","expires_in":3600,"refresh_token":"{{refreshToken}}","IssuedUtc":"{{issuedUtc}}"}""");
        return timeline;
    }

    /// <summary>
    /// The name follows the Google library's FileDataStore layout: the type's full name, a dash,
    /// then the key. The GoogleCalendar folder is created on each call if it is missing.
    /// </summary>
    private string TokenFile(string timelineKey) =>
        Path.Combine(Directory.CreateDirectory(Path.Combine(_contentRoot, "GoogleCalendar")).FullName,
            "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + timelineKey);

    /// <summary>
    /// Colour is printed as six hex digits, so ac725e and d06b64 tie each group to its calendar.
    /// </summary>
    private static string[] Lines(IEnumerable<Activity> activities) =>
        activities.Select(a => $"{a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm} {a.Title} [{a.Group.DisplayName} {a.Group.Color:x6}]").ToArray();

    [Fact]
    public void DayViewThroughRegisteredLoaderRefreshesAnExpiredTokenAndGroupsByCalendar()
    {
        var timeline = Timeline(Chosen, accessToken: "g-old", issuedUtc: "2020-01-01T00:00:00Z");

        var activities = _host.LoadDayView(timeline, March5.AddHours(8), March5.AddHours(18));

        // Asked for 08:00 to 18:00, the all-day Offsite and Trip are cut to that range, and a
        // location is appended to the title in parentheses.
        Assert.Equal(new[]
        {
            "05 08:00-05 18:00 Offsite [Work ac725e]",
            "05 10:00-05 11:00 Planning (Room 5) [Work ac725e]",
            "05 08:00-05 18:00 Trip [Home d06b64]",
        }, Lines(activities));
        Assert.All(activities, a => Assert.Equal(a.Group.DisplayName, a.Group.DisplayKey));
        Assert.Contains("\"g-token\"", File.ReadAllText(TokenFile(timeline.TimelineKey)));
    }

    [Fact]
    public void FetchThroughRegisteredFetcherGoesFromLastDayBackEachByEndDescending()
    {
        // The first four activities all fall on March 6, ordered by end from Trip, which ends at
        // 07 00:00, down to Late deploy at 01:00. There are eight in all.
        var activities = _host.Fetch(Timeline(Chosen), DateOnly.FromDateTime(March5), DateOnly.FromDateTime(March6));

        Assert.Equal(new[]
        {
            "06 00:00-07 00:00 Trip [Home d06b64]",
            "06 15:00-06 16:00 Retro (Room 6) [Work ac725e]",
            "06 08:00-06 09:00 Dentist [Home d06b64]",
            "06 00:00-06 01:00 Late deploy [Work ac725e]",
        }, Lines(activities.Take(4)));
        Assert.Equal(8, activities.Length);
    }

    [Fact]
    public void AllDayEventIsKeptOnlyWhenItCoversTheWholeRange()
    {
        // Over two whole days only the two-day Trip covers the range and is kept, active. Offsite,
        // which the single-day test shows, is dropped here.
        var activities = _host.LoadDayView(Timeline(Chosen), March5, March7);

        Assert.Contains("05 00:00-07 00:00 Trip [Home d06b64]", Lines(activities));
        Assert.DoesNotContain(activities, a => a.Title == "Offsite");
        Assert.All(activities.Where(a => a.Title == "Trip"), a => Assert.True(a.IsActive));
    }

    [Fact]
    public void CalendarFilterKeepsChosenCalendarsAllWhenNoneAreSetAndNothingWhenEmpty()
    {
        // Gives the distinct group names over March 5 for a timeline with the given calendar
        // filter.
        string[] Groups(string[] calendars) =>
            _host.LoadDayView(Timeline(calendars), March5, March6).Select(a => a.Group.DisplayName).Distinct().ToArray();

        Assert.Equal(new[] { "Work", "Home" }, Groups(Chosen));
        // null means no filter, so the Holidays calendar appears as well; an empty array shows
        // nothing.
        Assert.Equal(new[] { "Work", "Home", "Holidays" }, Groups(null));
        Assert.Empty(Groups(Array.Empty<string>()));
    }

    [Fact]
    public void EditWizardShowsAFailedCalendarListAsItsErrorAndStillSetsTheSignInButton()
    {
        var wizard = _host.Container.GetInstance<AddGoogleCalendarTimelineViewModel>();
        wizard.State = new TimelineEditorWizardState
        {
            EditedTimeline = Timeline(Chosen, accessToken: "g-old", issuedUtc: "2020-01-01T00:00:00Z", refreshToken: "g-revoked")
        };
        var loaded = new TaskCompletionSource();
        // Loading runs in the background. The command's CanExecuteChanged is taken as the signal
        // that it has finished, and the wait is capped at 30 seconds.
        wizard.AuthorizeCommand.CanExecuteChanged += (_, _) => loaded.TrySetResult();

        wizard.OnViewLoaded(false);

        Assert.True(loaded.Task.Wait(TimeSpan.FromSeconds(30)), "the view never finished loading");
        Assert.IsType<Google.Apis.Auth.OAuth2.Responses.TokenResponseException>(wizard.Error);
        Assert.False(wizard.AuthorizeCommand.CanExecute);
    }
}
