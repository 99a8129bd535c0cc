using System.Reflection;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json.Linq;

namespace Example;

/// <summary>Does the host's part: builds the stand-in host and starts the plug-ins of the referenced parts.</summary>
public class ExampleHost
{
    public static readonly string[] Parts = { "PluginsAcrobat", "BluebeamRevu", "Plugins", "ExchangeCalendar", "GoogleCalendar", "OutlookCalendar" };

    public ServiceContainer Container { get; } = new();
    public TimelineTypeRegistry Timelines { get; } = new();
    public SourceTypeRegistry Sources { get; } = new();
    public GlobalAppSettings Settings { get; } = new();

    /// <param name="contentRoot">Where each plug-in's content folder is, one per part, named after its assembly.</param>
    public ExampleHost(string contentRoot = null)
    {
        Container.RegisterInstance<ITimelineTypeRegistry>(Timelines);
        Container.RegisterInstance<ITimelineFactory>(Timelines);
        Container.RegisterInstance<ITimelineEntityFactory>(Timelines);
        Container.RegisterInstance<ISourceTypeRegistry>(Sources);
        Container.RegisterInstance<ITranslator>(new Translator());
        Container.RegisterInstance(Settings);
        Container.RegisterInstance(new TimelinesMessageClient());
        Container.RegisterInstance<IPE>(Container.Build<PE>());
        Assembly.Load("OutlookStandIn"); // the Outlook stand-in, which MarshalEx finds by its ProgId
        Container.StartPlugins(Parts.Select(Assembly.Load), contentRoot ?? Path.Combine(AppContext.BaseDirectory, "Content"));
    }

    /// <summary>Asks every registered retriever, as the host does for the active window.</summary>
    public DocumentInfo FindDocument(ApplicationInfo application) =>
        Container.GetAllInstances<IDocumentRetreiver>()
                 .Select(r => r.GetDocument(application))
                 .FirstOrDefault(d => d != null);

    /// <summary>A timeline of a registered type, from a JSON file: type, displayName, timelineKey, properties.</summary>
    public Timeline LoadTimeline(string file)
    {
        var json = JObject.Parse(File.ReadAllText(file));
        var timeline = Timelines.Create((string)json["type"], "");
        timeline.DisplayName = (string)json["displayName"];
        timeline.TimelineKey = (string)json["timelineKey"];
        foreach (var property in (JObject)json["properties"] ?? new JObject())
            timeline.Properties[property.Key] = property.Value is JValue value ? value.Value : property.Value;
        return timeline;
    }

    /// <summary>The day view of a timeline through its registered loader; throws what the loader reports.</summary>
    public Activity[] LoadDayView(Timeline timeline, DateTime from, DateTime to)
    {
        var done = new TaskCompletionSource<Activity[]>();
        Sources.GetDayViewLoader(timeline.TimelineType.TypeName).BeginLoad(
            new Dictionary<Timeline, object> { [timeline] = timeline.Timestamp }, from, to,
            (results, error) =>
            {
                if (error != null)
                    done.TrySetException(error);
                else if (results.GetValueOrDefault(timeline) is { } result)
                    done.TrySetResult(result.Activities);
            });
        return done.Task.GetAwaiter().GetResult();
    }

    /// <summary>The activities of whole days through the timeline type's registered fetcher.</summary>
    public Activity[] Fetch(Timeline timeline, DateOnly firstDay, DateOnly lastDay) =>
        Sources.GetActivityFetcher(timeline.TimelineType.TypeName)
               .Enumerate(timeline, firstDay.DayNumber, lastDay.DayNumber, null, false)
               .ToArray();
}
