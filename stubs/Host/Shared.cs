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
