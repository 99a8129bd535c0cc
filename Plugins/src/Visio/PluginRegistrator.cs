/*
 * Plugin entry point that registers one MsProjectRetriever instance as a document retriever with
 * the supplied service registry.
 */
using Finkit.ManicTime.Shared.Plugins;

using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

using Plugins.MsProject;

namespace Plugins.Visio;

[Plugin]
public class PluginRegistrator
{
    public PluginRegistrator(IServiceRegistry serviceRegistry)
    {
        serviceRegistry.RegisterInstance<IDocumentRetreiver>(new MsProjectRetriever());
    }
}
