/*
 * Runs one plug-in call from the command line against ExampleHost, which gets the PLUGINS_CONTENT
 * environment variable (null when it is unset). "document" prints the document the host finds for
 * a process name and window title. "calendar" and "fetch" load a timeline from a JSON file and
 * print its activities over a range. The exit code is 0 on success, 1 when loading or listing
 * throws, and 2 for a usage error.
 */
using Example;
using Finkit.ManicTime.Plugins.Activities;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

const string usage = """
    usage: document <process name> <window title> [product major version]
           calendar <timeline.json> <from time> <to time>
           fetch <timeline.json> <first day> <last day>
    """;

// Every command takes at least two operands after its name, so fewer than three arguments can only
// be a usage error.
if (args.Length < 3)
{
    Console.Error.WriteLine(usage);
    return 2;
}

var host = new ExampleHost(Environment.GetEnvironmentVariable("PLUGINS_CONTENT"));
switch (args[0])
{
    case "document":
        var document = host.FindDocument(new ApplicationInfo
        {
            ProcessName = args[1],
            WindowTitle = args[2],
            ProductMajorPart = args.Length > 3 ? int.Parse(args[3]) : null
        });
        if (document == null)
        {
            Console.WriteLine("no document found");
            return 0;
        }
        Console.WriteLine($"DocumentGroupName: {document.DocumentGroupName}");
        Console.WriteLine($"DocumentName: {document.DocumentName}");
        Console.WriteLine($"DocumentType: {document.DocumentType}");
        return 0;
    // The when guard covers both patterns, so "calendar" or "fetch" with other than exactly four
    // arguments falls through to the usage message.
    case "calendar" or "fetch" when args.Length == 4:
        try
        {
            var timeline = host.LoadTimeline(args[1]);
            // calendar parses its bounds as times and asks the day view, while fetch parses them
            // as dates. Bounds that fail to parse throw here and are reported by the catch below.
            var activities = args[0] == "calendar"
                ? host.LoadDayView(timeline, DateTime.Parse(args[2]), DateTime.Parse(args[3]))
                : host.Fetch(timeline, DateOnly.Parse(args[2]), DateOnly.Parse(args[3]));
            Print(activities);
            return 0;
        }
        catch (Exception e)
        {
            // GetBaseException follows the InnerException chain to its innermost exception, so a
            // wrapped failure prints the root message.
            Console.WriteLine($"error: {e.GetBaseException().Message}");
            return 1;
        }
    default:
        Console.Error.WriteLine(usage);
        return 2;
}

static void Print(Activity[] activities)
{
    Console.WriteLine($"{activities.Length} activities");
    // x6 pads the colour to six lowercase hex digits, so 0xFF prints #0000ff. A value with alpha
    // bits set, such as 0xFF3366CC, prints all eight digits.
    foreach (var a in activities)
        Console.WriteLine($"{a.StartTime:yyyy-MM-dd HH:mm:ss} - {a.EndTime:yyyy-MM-dd HH:mm:ss}  {a.Title}"
                          + (a.Group == null ? "" : $"  [{a.Group.DisplayName} #{a.Group.Color:x6}]"));
}
