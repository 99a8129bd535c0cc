// Stand-in for a running Outlook application, reached late-bound the way the Outlook calendar part
// reaches the real one (MarshalEx.GetActiveObject("Outlook.Application")). It holds the folders and
// appointments of a JSON data file named by OUTLOOK_DATA (or Application.DataFile) and answers
// only the calls the part makes: the session's folders, a folder by entry id, and a folder's items
// sorted, with recurrences included, restricted to a [Start]/[End] filter. Without a data file
// Outlook is not running.
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace OutlookStandIn;

[ProgId("Outlook.Application")]
public class Application
{
    public static string DataFile { get; set; } = Environment.GetEnvironmentVariable("OUTLOOK_DATA");

    private readonly NameSpace _session;

    public Application()
    {
        if (string.IsNullOrEmpty(DataFile))
            throw new COMException("Outlook is not running (no data file is named).", unchecked((int)0x800401E3));
        var data = JsonSerializer.Deserialize<FolderData>(File.ReadAllText(DataFile), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        _session = new NameSpace(data.Folders.Select(f => new MAPIFolder(f)).ToList());
    }

    public NameSpace GetNamespace(string type) => _session;
}

public class NameSpace(List<MAPIFolder> folders)
{
    public List<MAPIFolder> Folders { get; } = folders;

    public MAPIFolder GetFolderFromID(string entryId) =>
        Folders.SelectMany(f => f.Self()).FirstOrDefault(f => f.EntryID == entryId)
        ?? throw new COMException($"The folder {entryId} could not be found.", unchecked((int)0x8004010F));
}

public class MAPIFolder(FolderData data)
{
    public string EntryID => data.EntryId;
    public string Name => data.Name;
    public int DefaultItemType => data.DefaultItemType;
    public List<MAPIFolder> Folders { get; } = (data.Folders ?? new()).Select(f => new MAPIFolder(f)).ToList();

    /// <summary>A new collection of the folder's appointments, as each read of Items gives.</summary>
    public Items Items => new((data.Appointments ?? new()).Select(a => new AppointmentItem(a, a.Start)).ToList());

    internal IEnumerable<MAPIFolder> Self() => Folders.SelectMany(f => f.Self()).Prepend(this);
}

public class Items(List<AppointmentItem> items) : IEnumerable
{
    private bool _sorted;

    public bool IncludeRecurrences { get; set; }

    public void Sort(string property)
    {
        if (property != "[Start]")
            throw new COMException($"Sorting by {property} is not supported.");
        _sorted = true;
    }

    /// <summary>The items that pass a filter of [Start]/[End] comparisons joined by AND, each
    /// recurring appointment expanded into its occurrences when recurrences are included.</summary>
    public Items Restrict(string filter)
    {
        var conditions = Regex.Matches(filter, @"\[(Start|End)\]\s*(<=|>=|<>|<|>|=)\s*'([^']*)'")
            .Select(m => (Property: m.Groups[1].Value, Operator: m.Groups[2].Value, Value: DateTime.Parse(m.Groups[3].Value, CultureInfo.CurrentCulture)))
            .ToList();
        var candidates = IncludeRecurrences ? items.SelectMany(i => i.Occurrences()) : items;
        var passed = candidates.Where(i => conditions.All(c => Compare(c.Property == "Start" ? i.Start : i.End, c.Operator, c.Value)));
        return new Items((_sorted ? passed.OrderBy(i => i.Start) : passed).ToList()) { _sorted = _sorted, IncludeRecurrences = IncludeRecurrences };
    }

    private static bool Compare(DateTime left, string op, DateTime right) => op switch
    {
        "<" => left < right,
        "<=" => left <= right,
        ">" => left > right,
        ">=" => left >= right,
        "=" => left == right,
        _ => left != right
    };

    public IEnumerator GetEnumerator() => (_sorted ? items.OrderBy(i => i.Start) : items.AsEnumerable()).GetEnumerator();
}

public class AppointmentItem(AppointmentData data, DateTime start)
{
    public string EntryID => data.EntryId;
    public string Subject => data.Subject;
    public string Location => data.Location;
    public string Categories => data.Categories;
    public bool AllDayEvent => data.AllDayEvent;
    public DateTime Start => start;
    public DateTime End => start + (data.End - data.Start);

    internal IEnumerable<AppointmentItem> Occurrences()
    {
        if (data.Recurrence == null)
        {
            yield return this;
            yield break;
        }
        for (var s = data.Start; s.Date <= data.Recurrence.Until; s = s.AddDays(data.Recurrence.IntervalDays))
            yield return new AppointmentItem(data, s);
    }
}

public class FolderData
{
    public string EntryId { get; set; }
    public string Name { get; set; }
    public int DefaultItemType { get; set; }
    public List<FolderData> Folders { get; set; }
    public List<AppointmentData> Appointments { get; set; }
}

public class AppointmentData
{
    public string EntryId { get; set; }
    public string Subject { get; set; }
    public string Location { get; set; }
    public string Categories { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public bool AllDayEvent { get; set; }
    public RecurrenceData Recurrence { get; set; }
}

public class RecurrenceData
{
    public int IntervalDays { get; set; }
    public DateTime Until { get; set; }
}
