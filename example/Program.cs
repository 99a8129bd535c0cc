using Example;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

const string usage = "usage: document <process name> <window title> [product major version]";

if (args.Length < 3 || args[0] != "document")
{
    Console.Error.WriteLine(usage);
    return 2;
}

var host = new ExampleHost();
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
