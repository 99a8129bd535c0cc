// Stand-in for the host's shared helpers: its log (written to stderr) and small extensions.
using System.Collections.ObjectModel;

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception exception) => Console.Error.WriteLine($"[error] {exception}");

        public static void WriteError(string format, params object[] args) => Write("error", format, args);

        public static void WriteInfo(string format, params object[] args) => Write("info", format, args);

        private static void Write(string level, string format, object[] args) =>
            Console.Error.WriteLine($"[{level}] " + (args.Length == 0 ? format : string.Format(format, args)));
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class StringExtensions
    {
        public static bool IsAnyOfIgnoringCase(this string value, params string[] candidates) =>
            candidates.Any(c => string.Equals(value, c, StringComparison.OrdinalIgnoreCase));
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class EnumerableExtensions
    {
        public static ReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<TSource, TKey, TValue>(
            this IEnumerable<TSource> source, Func<TSource, TKey> key, Func<TSource, TValue> value) =>
            new(source.ToDictionary(key, value));
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }

    public static class ColorHelper
    {
        /// <summary>A colour as the host stores it: 0xRRGGBB.</summary>
        public static int RgbValuesToColor(int red, int green, int blue) => (red << 16) | (green << 8) | blue;

        /// <summary>"#RRGGBB" as an opaque 0xAARRGGBB value.</summary>
        public static int ToArgb(string color) => unchecked((int)0xFF000000) | Extensions.ColorExtensions.ToRgb(color);
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset time) => time.ToString("o");
    }

    public static class EachExtension
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}

namespace Finkit.ManicTime.Shared.Extensions
{
    public static class ColorExtensions
    {
        /// <summary>"#RRGGBB" as the host stores a colour: 0xRRGGBB.</summary>
        public static int ToRgb(this string color) => Convert.ToInt32(color.TrimStart('#'), 16) & 0xFFFFFF;
    }
}

namespace Finkit.ManicTime.Shared.Json
{
    public static class JsonSettings
    {
        public static readonly Newtonsoft.Json.JsonSerializerSettings Default = new();
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    /// <summary>How far after midnight the user's day starts.</summary>
    public readonly struct DayStartShift
    {
        public DayStartShift(TimeSpan offset) => Offset = offset;

        public TimeSpan Offset { get; }

        public static implicit operator TimeSpan(DayStartShift shift) => shift.Offset;
    }

    public static class DateTimeHelper
    {
        /// <summary>The time on the unshifted clock, where every day starts at midnight.</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;

        /// <summary>The date of the (shifted) day that holds the time.</summary>
        public static DateTime AsStartDate(this DateTime time, TimeSpan dayStartShift) => time.GetShiftedTime(dayStartShift).Date;

        /// <summary>The date of a time on the unshifted clock (an all-day event's bound).</summary>
        public static DateTime FromUnshiftedDateTime(DateTime time) => time.Date;
    }
}

namespace Finkit.ManicTime.Shared.Time
{
    public static class WindowsDayStartShiftHelper
    {
        /// <summary>The start of a day given by its number (<see cref="DateOnly.DayNumber"/>).</summary>
        public static DateTime AsStartDateTime(this int day, DayStartShifting.DayStartShift dayStartShift) =>
            DateOnly.FromDayNumber(day).ToDateTime(TimeOnly.MinValue) + dayStartShift.Offset;
    }
}

namespace Finkit.ManicTime.Shared.AppSettings
{
    public class GlobalAppSettings
    {
        public TimeSpan DayStartShift { get; set; }

        public GlobalAppSettings GetSnapshot(object scope = null, bool refresh = false) => (GlobalAppSettings)MemberwiseClone();

        public DayStartShifting.DayStartShift GetDayStartShift() => new(DayStartShift);
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    /// <summary>No translations here: a key stands for itself.</summary>
    public class Translator : ITranslator
    {
        public string GetTranslation(string key) => key;
    }
}

namespace Finkit.ManicTime.Common
{
    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }

    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
        public const string HelpAddGoogleTimeline = "help/add-google-timeline";
        public const string HelpAddOutlookTimeline = "help/add-outlook-timeline";
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    public class Translation
    {
        public static Translation Current { get; } = new();

        public string this[string key] => key;
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand : System.Windows.Input.ICommand
    {
        private readonly Action _execute;
        private bool _canExecute = true;

        public DelegateCommand(Action execute) => _execute = execute;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute
        {
            get => _canExecute;
            set
            {
                _canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Execute() => _execute();

        bool System.Windows.Input.ICommand.CanExecute(object parameter) => CanExecute;

        void System.Windows.Input.ICommand.Execute(object parameter) => Execute();
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    public class SaveTimelineResult
    {
        public long Timestamp { get; set; }
    }

    /// <summary>Keeps the timelines that plug-ins save, each save with a new timestamp.</summary>
    public class TimelinesMessageClient
    {
        private long _timestamp;

        public Dictionary<string, global::Finkit.ManicTime.Plugins.Timelines.Timeline> Saved { get; } = new();

        public Task<SaveTimelineResult> SaveTimeline(global::Finkit.ManicTime.Plugins.Timelines.Timeline timeline, CancellationToken cancellationToken)
        {
            lock (Saved)
                Saved[timeline.TimelineKey ?? timeline.Name] = timeline;
            return Task.FromResult(new SaveTimelineResult { Timestamp = Interlocked.Increment(ref _timestamp) });
        }
    }
}
