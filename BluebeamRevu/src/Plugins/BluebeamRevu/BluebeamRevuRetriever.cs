/*
 * Maps a Bluebeam Revu window to the document it shows by looking up a name taken from the window
 * title in the recent-sessions file for the process's major version. Parsed entries are cached per
 * major version, keyed by file name without extension. The session file's last write time decides
 * when the file is parsed again. Parse and regex failures are logged and end in null or an empty
 * result.
 */
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.BluebeamRevu;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.PerProcess)]
public class BluebeamRevuRetriever : DocumentRetreiverBase
{
    protected override bool CheckForProcess(ApplicationInfo application)
    {
        var processName = application.ProcessName;

        return processName != null
               && processName.IsAnyOfIgnoringCase("BluebeamRevu", "BluebeamRevuPdfx");
    }

    protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
    {
        // The major version picks the session folder, so without it there is nothing to look up.
        if (!application.ProductMajorPart.HasValue)
            return null;

        try
        {
            var windowTitle = ExtractFileName(application.WindowTitle);
            if (windowTitle == null)
                return null;

            CacheBluebeamRevuSessionById(application.ProductMajorPart.Value);

            // A trailing asterisk is removed before the lookup, so a title that yields "Plan A*"
            // finds the entry keyed "Plan A".
            if (_documentsBySession.GetValueOrDefault(application.ProductMajorPart.Value)?.GetValueOrDefault(windowTitle.TrimEnd('*')) is { } result)
                return CreateDocumentInfo(result);

            // A name not found in the session file is logged at info level and gives null.
            ApplicationLog.WriteInfo(windowTitle, Array.Empty<object?>());
            return null;
        }
        catch (Exception exception)
        {
            ApplicationLog.WriteError(exception);
        }

        return null;
    }

    private string? ExtractFileName(string? windowTitle)
    {
        if (string.IsNullOrEmpty(windowTitle))
            return null;

        // The first pattern takes the text before ".pdf {", e.g. "Plan A.pdf {Session}" gives
        // "Plan A". Only when it yields null is the second tried, which takes the text before a
        // spaced hyphen or dash that comes before " {".
        return MatchFirstGroup("([^/}]+).pdf\\s\\{(.*)")
               ?? MatchFirstGroup("(.*)\\s[-—]\\s(.*)\\s\\{(.*)");

        string? MatchFirstGroup(string pattern)
        {
            Match match;
            try
            {
                match = Regex.Match(windowTitle, pattern);
            }
            catch (Exception exception)
            {
                ApplicationLog.WriteError(exception);
                return null;
            }

            if (!match.Success && match.Groups.Count < 2)
                return null;

            return match.Groups.Cast<Group>()
                                .Skip(1)
                                .Select(group => group.ToString().Trim())
                                .FirstOrDefault();
        }
    }

    private void CacheBluebeamRevuSessionById(int major)
    {
        var sessionFile = new FileInfo(GetSessionFile(major));

        if (!sessionFile.Exists)
        {
            // A missing file is logged once per version: an empty map is stored, and later calls
            // return when they find the key.
            if (_documentsBySession.ContainsKey(major))
                return;

            var message = $"[{nameof(BluebeamRevuRetriever)}] Session file {sessionFile.FullName} does not exist. Skipping further actions";
            ApplicationLog.WriteError(message, Array.Empty<object?>());
            _documentsBySession.Add(major, ReadOnlyDictionary<string, DocumentEntry>.Empty);
            return;
        }
        else if (_documentsBySession.GetValueOrDefault(major) == null || sessionFile.LastWriteTimeUtc != _lastWriteTimesBySession.GetValueOrDefault(major)) // filesystem event within recently opened documents
        {
            // Entries that share a name without extension collapse to the one with the latest
            // timestamp, e.g. Plan.pdf in two folders keeps the newer, so each key is unique.
            _documentsBySession[major] = ParseDocuments(sessionFile).Select(document => new { Name = Path.GetFileNameWithoutExtension(document.FileName), Document = document })
                                                                    .GroupBy(pair => pair.Name)
                                                                    .Select(grouping => grouping.OrderByDescending(pair => pair.Document.LastWriteTimeUtc)
                                                                                                .First())
                                                                    .ToReadOnlyDictionary(pair => pair.Name,
                                                                                          pair => pair.Document);
        }
        else return; // parsed documents already up to date

        // Recorded only after a refresh, so an unchanged file is not parsed again, even one whose
        // parse failed and left an empty map.
        _lastWriteTimesBySession[major] = sessionFile.LastWriteTimeUtc;
    }

    private DocumentEntry[] ParseDocuments(FileInfo file)
    {
        try
        {
            using var stream = file.OpenRead();
            using var reader = new BinaryReader(stream);
            
            // Any read error, such as a truncated file or a count too large for Enumerable.Range,
            // lands in the catch and yields an empty array.
            return DocumentReader.ReadDocumentEntries(reader);
        }
        catch (Exception exception)
        {
            ApplicationLog.WriteError($"Exception occurred while parsing '{file.FullName}': {{0}}", exception);
        }

        return Array.Empty<DocumentEntry>();
    }

    private DocumentInfo CreateDocumentInfo(DocumentEntry document) => new()
    {
        DocumentGroupName = document.FileName,
        DocumentName = Path.Combine(document.FolderPath, document.FileName),
        DocumentType = "Bluebeam Revu document"
    };

    /// <summary>
    /// Builds %AppData%\Bluebeam Software\Bluebeam Revu\{major}\RecentSessions, e.g. major 20 gives
    /// ...\Bluebeam Revu\20\RecentSessions.
    /// </summary>
    private string GetSessionFile(int major) // depends on version
    {
        var directory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var versionFolder = $"Bluebeam Software\\Bluebeam Revu\\{major}";
        var sessionFileName = "RecentSessions";
        return Path.Combine(Path.Combine(directory, versionFolder), sessionFileName);
    }

    private readonly Dictionary<int, DateTime> _lastWriteTimesBySession = new();
    private readonly Dictionary<int, ReadOnlyDictionary<string, DocumentEntry>> _documentsBySession = new();
}
