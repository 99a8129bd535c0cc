// Stand-in for the host's document tracking: what an application is, what a document is, and the
// base class whose public entry the host calls for every registered retriever.
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public class ApplicationInfo
    {
        public string ProcessName { get; set; }
        public string WindowTitle { get; set; }
        public int? ProductMajorPart { get; set; }
    }

    public class DocumentInfo
    {
        public string DocumentGroupName { get; set; }
        public string DocumentName { get; set; }
        public string DocumentType { get; set; }
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    public enum DocumentCacheOption
    {
        AllInstances,
        PerProcess,
        OneInstancePerProcess
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
    }

    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo GetDocumentInfo(ApplicationInfo application);

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            try
            {
                return CheckForProcess(application) ? GetDocumentInfo(application) : null;
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
                return null;
            }
        }
    }
}
