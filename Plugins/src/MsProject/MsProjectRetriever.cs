/*
 * Reports the project open in the running Microsoft Project instance as the current document for
 * the "WinProj" process. GetDocumentInfo asks GetInternal to read the active project's full path
 * over COM, and caches each result under the window title. When the COM server replies that it is
 * busy, the last result cached for that title is returned instead.
 */
using System.Runtime.InteropServices;

using Finkit.ManicTime.Common.Win32.COM;

using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.MsProject;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.OneInstancePerProcess)]
public class MsProjectRetriever : DocumentRetreiverBase
{
    /// <summary>
    /// HRESULT that COM returns when the server rejects a call because it is busy; compared as
    /// unsigned because COMException.ErrorCode is a signed int.
    /// </summary>
    private const uint RpcServerCallRetryLater = 0x8001010A;

    private readonly Dictionary<string, DocumentInfo> _documentCache = new();

#pragma warning disable CS0618 // Type or member is obsolete
    protected override bool CheckForProcess(ApplicationInfo application) =>
        string.Equals(application.ProcessName, "WinProj", StringComparison.OrdinalIgnoreCase);
#pragma warning restore CS0618 // Type or member is obsolete

    protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
    {
        try
        {
            // The entry is overwritten on each successful call, so a null result also replaces an
            // earlier entry for the same title.
            return _documentCache[application.WindowTitle] = GetInternal();
        }
        catch (COMException e) when ((uint)e.ErrorCode == RpcServerCallRetryLater)
        {
            // Yields null when no earlier call for this window title has completed.
            return _documentCache.GetValueOrDefault(application.WindowTitle);
        }
    }

    private DocumentInfo GetInternal()
    {
        DocumentInfo? info = null;

        dynamic? app = null;

        try
        {
            app = MarshalEx.GetActiveObject("MSProject.Application");

            var path = app.ActiveProject.FullName;

            if (!string.IsNullOrEmpty(path))
            {
                info = new DocumentInfo
                {
                    DocumentGroupName = Path.GetFileNameWithoutExtension(path),
                    DocumentName = path,
                    DocumentType = "Project"
                };
            }
        }
        finally
        {
            if (app != null)
            {
                // Runs even when reading ActiveProject throws, so the COM reference is released
                // while the exception still propagates to GetDocumentInfo.
                Marshal.ReleaseComObject(app);
            }
        }

        return info;
    }
}
