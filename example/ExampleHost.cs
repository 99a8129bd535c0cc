using System.Reflection;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Example;

/// <summary>Does the host's part: builds the stand-in host and starts the plug-ins of the referenced parts.</summary>
public class ExampleHost
{
    public static readonly string[] Parts = { "PluginsAcrobat", "BluebeamRevu", "Plugins" };

    public ServiceContainer Container { get; } = new();

    public ExampleHost()
    {
        Container.StartPlugins(Parts.Select(Assembly.Load));
    }

    /// <summary>Asks every registered retriever, as the host does for the active window.</summary>
    public DocumentInfo FindDocument(ApplicationInfo application) =>
        Container.GetAllInstances<IDocumentRetreiver>()
                 .Select(r => r.GetDocument(application))
                 .FirstOrDefault(d => d != null);
}
