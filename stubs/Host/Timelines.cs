// Stand-in for the host's timeline model and plug-in registries: timelines and their types,
// activities, groups, the registries that store what plug-ins register and hand it back, and the
// factories that create what a timeline type registered.
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Plugins
{
    public class PluginContext
    {
        public string Spec { get; set; }
        public string ContentDir { get; set; }
    }

    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline);
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public int Color { get; set; }
        public string SourceId { get; set; }
        public string DisplayKey { get; set; }
        public string DisplayName { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    public class Activity
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan Duration { get; set; }
        public string DisplayName { get; set; }
        /// <summary>The host's other name for <see cref="DisplayName"/>.</summary>
        public string Title { get => DisplayName; set => DisplayName = value; }
        public string Tooltip { get; set; }
        public string AdditionalData { get; set; }
        public string SourceId { get; set; }
        public string DataKey { get; set; }
        public bool IsActive { get; set; }
        public Group Group { get; set; }
        public ValueList StringValues { get; } = new();
        public ValueList Categories { get; } = new();
    }

    /// <summary>Named values of an activity, each with whether the host shows it.</summary>
    public class ValueList : List<(string Name, string Value, bool Visible)>
    {
        public void Add(string name, string value, bool visible) => Add((name, value, visible));

        public void Add(string name, bool visible) => Add((name, null, visible));
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Calendars
{
    public static class CalendarRecord
    {
        public const string SubjectField = "Subject";
        public const string CalendarNameField = "CalendarName";
    }
}

namespace Finkit.ManicTime.Plugins.Time
{
    public class Day
    {
        public Day(DateTime time)
        {
            Start = time.Date;
            End = Start.AddDays(1);
        }

        public DateTime Start { get; }
        public DateTime End { get; }
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    public interface IPE
    {
        Activity Create(ActivityTimelineBase timeline, DateTime startTime, DateTime endTime, string title,
            (string Name, string Value)[] stringValues);
    }

    /// <summary>Creates a plain activity of a timeline from its times, title and values.</summary>
    public class PE : IPE
    {
        private readonly ITimelineEntityFactory _entityFactory;

        public PE(ITimelineEntityFactory entityFactory) => _entityFactory = entityFactory;

        public Activity Create(ActivityTimelineBase timeline, DateTime startTime, DateTime endTime, string title,
            (string Name, string Value)[] stringValues)
        {
            var activity = _entityFactory.Create<Activity>((Timeline)timeline);
            activity.StartTime = startTime;
            activity.EndTime = endTime;
            activity.Duration = endTime - startTime;
            activity.Title = title;
            foreach (var (name, value) in stringValues)
                activity.StringValues.Add(name, value, false);
            return activity;
        }
    }
}

namespace Finkit.ManicTime.Plugins.Timelines
{
    public abstract class ActivityTimelineBase
    {
    }

    public class Timeline : ActivityTimelineBase
    {
        private readonly Func<Timeline, string> _getDefaultDisplayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; }
        public string GenericTypeName { get; }
        public string TimelineKey { get; set; }
        public string DisplayName { get; set; }
        public string Name => string.IsNullOrEmpty(DisplayName) ? _getDefaultDisplayName(this) : DisplayName;
        public string SourceAddress { get; set; }
        public string SourceTypeName { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public long Timestamp { get; set; }
        public List<Group> Groups { get; } = new();
        public Dictionary<string, object> Properties { get; } = new();

        /// <summary>A property's value as T; a value read from JSON is converted once and kept.</summary>
        protected T GetPropertyValueOrDefault<T>(string name)
        {
            if (!Properties.TryGetValue(name, out var value) || value == null)
                return default;
            if (value is T typed)
                return typed;
            var converted = JToken.FromObject(value).ToObject<T>();
            Properties[name] = converted;
            return converted;
        }
    }

    public class TimelineType
    {
        private readonly Func<string> _getName;

        public TimelineType(string spec, string typeName, Func<string> getName)
        {
            Spec = spec;
            TypeName = typeName;
            _getName = getName;
        }

        public string Spec { get; }
        public string TypeName { get; }
        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances(bool allow)
        {
            AllowMultipleInstances = allow;
            return this;
        }

        public string GetDefaultDisplayName() => _getName();
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineFactory<T>(string timelineTypeName, Func<T> factory) where T : Timeline;
        void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> factory);
    }

    public static class FileDataSourceFactory
    {
        public const string FileDataSourceTypeName = "File";
    }

    /// <summary>Stores the registered timeline types and factories, and creates from them.</summary>
    public class TimelineTypeRegistry : ITimelineTypeRegistry, Common.ITimelineFactory, ITimelineEntityFactory
    {
        private readonly Dictionary<string, TimelineType> _types = new();
        private readonly Dictionary<string, Func<Timeline>> _factories = new();
        private readonly List<(string TypeName, Type Type, Func<object> Create)> _entityFactories = new();

        public void RegisterTimeline(TimelineType timelineType) => _types[timelineType.TypeName] = timelineType;

        public void RegisterTimelineFactory<T>(string timelineTypeName, Func<T> factory) where T : Timeline =>
            _factories[timelineTypeName] = factory;

        public void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> factory) =>
            _entityFactories.Add((timelineTypeName, typeof(T), () => factory()));

        public Timeline Create(string timelineTypeName, string dataSourceTypeName)
        {
            if (!_factories.TryGetValue(timelineTypeName, out var factory))
                throw new KeyNotFoundException($"No timeline factory is registered for '{timelineTypeName}'.");
            var timeline = factory();
            timeline.SourceTypeName = dataSourceTypeName;
            return timeline;
        }

        public T Create<T>(Timeline timeline)
        {
            var registered = _entityFactories.LastOrDefault(f => f.TypeName == timeline.TimelineType.TypeName && typeof(T).IsAssignableFrom(f.Type));
            return registered.Create != null ? (T)registered.Create() : Activator.CreateInstance<T>();
        }
    }
}

namespace Finkit.ManicTime.Common
{
    public interface ITimelineFactory
    {
        Timeline Create(string timelineTypeName, string dataSourceTypeName);
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }
        public Folder[] Folders { get; }
        public object Timestamp { get; }
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }

    public class SourceType
    {
        public SourceType(string typeName, Func<string> getName, int sortOrder = 0)
        {
            TypeName = typeName;
            GetName = getName;
            SortOrder = sortOrder;
        }

        public string TypeName { get; }
        public Func<string> GetName { get; }
        public int SortOrder { get; }
        public string HelpTopic { get; private set; }
        public string Icon32Path { get; private set; }
        public Func<string> GetDescription { get; private set; }

        public SourceType WithHelpTopic(string helpTopic) { HelpTopic = helpTopic; return this; }
        public SourceType WithIcon32Path(string path) { Icon32Path = path; return this; }
        public SourceType WithGetDescription(Func<string> getDescription) { GetDescription = getDescription; return this; }
    }

    public interface ISourceTypeRegistry
    {
        ISourceTypeRegistry RegisterSourceType(SourceType sourceType);
        ISourceTypeRegistry RegisterDayViewLoader(string timelineTypeName, IDayViewLoader loader);
        ISourceTypeRegistry RegisterActivityFetcher(string timelineTypeName, IActivityFetcher fetcher);
        ISourceTypeRegistry RegisterAddTimelineViewModelFactory(string timelineTypeName, Func<object> factory);
        IDayViewLoader GetDayViewLoader(string timelineTypeName);
        IActivityFetcher GetActivityFetcher(string timelineTypeName);
    }

    /// <summary>Stores what the plug-ins register for their timeline types and hands it back.</summary>
    public class SourceTypeRegistry : ISourceTypeRegistry
    {
        private readonly Dictionary<string, SourceType> _sourceTypes = new();
        private readonly Dictionary<string, IDayViewLoader> _dayViewLoaders = new();
        private readonly Dictionary<string, IActivityFetcher> _fetchers = new();
        private readonly Dictionary<string, Func<object>> _viewModelFactories = new();

        public ISourceTypeRegistry RegisterSourceType(SourceType sourceType) => Set(_sourceTypes, sourceType.TypeName, sourceType);
        public ISourceTypeRegistry RegisterDayViewLoader(string timelineTypeName, IDayViewLoader loader) => Set(_dayViewLoaders, timelineTypeName, loader);
        public ISourceTypeRegistry RegisterActivityFetcher(string timelineTypeName, IActivityFetcher fetcher) => Set(_fetchers, timelineTypeName, fetcher);
        public ISourceTypeRegistry RegisterAddTimelineViewModelFactory(string timelineTypeName, Func<object> factory) => Set(_viewModelFactories, timelineTypeName, factory);
        public IDayViewLoader GetDayViewLoader(string timelineTypeName) => _dayViewLoaders[timelineTypeName];
        public IActivityFetcher GetActivityFetcher(string timelineTypeName) => _fetchers[timelineTypeName];

        private ISourceTypeRegistry Set<T>(Dictionary<string, T> registry, string name, T value)
        {
            registry[name] = value;
            return this;
        }
    }
}
