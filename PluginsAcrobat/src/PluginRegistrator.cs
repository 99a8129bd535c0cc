/*
 * Registers a single AcrobatRetreiver instance as a document retriever when the plugin host
 * constructs this class.
 */
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Acrobat
{
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new AcrobatRetreiver());
        }
    }
}
