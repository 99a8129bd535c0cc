// Stand-in for the host's plug-in loading: the [Plugin] marker and the host's small container,
// which serves IServiceRegistry, IServiceLocator and IObjectBuilder by constructor injection.
using System.Reflection;

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);

        /// <summary>Registers T as one instance, built with its dependencies when first asked for.</summary>
        void RegisterInstance<T>();
    }

    /// <summary>The host's container: registered instances, constructor injection, everything else built.</summary>
    public class ServiceContainer : IServiceRegistry, Ioc.IServiceLocator, ObjectBuilding.IObjectBuilder
    {
        private readonly Dictionary<Type, List<object>> _instances = new();

        public ServiceContainer()
        {
            RegisterInstance<IServiceRegistry>(this);
            RegisterInstance<Ioc.IServiceLocator>(this);
            RegisterInstance<ObjectBuilding.IObjectBuilder>(this);
        }

        public void RegisterInstance<T>(T instance) => Register(typeof(T), instance);

        public void RegisterInstance<T>() => Register(typeof(T), new Lazy<object>(() => Build(typeof(T))));

        public void Register(Type type, object instance)
        {
            if (!_instances.TryGetValue(type, out var list))
                _instances[type] = list = new List<object>();
            list.Add(instance);
        }

        public T GetInstance<T>() => (T)Resolve(typeof(T));

        public IEnumerable<T> GetAllInstances<T>() =>
            _instances.GetValueOrDefault(typeof(T))?.Select(Unwrap).Cast<T>() ?? Enumerable.Empty<T>();

        public T Build<T>() => (T)Build(typeof(T));

        public object Resolve(Type type)
        {
            if (_instances.TryGetValue(type, out var list))
                return Unwrap(list[^1]);
            return Build(type);
        }

        private bool CanResolve(Type type) =>
            _instances.ContainsKey(type) || (type.IsClass && !type.IsAbstract && type != typeof(string) && !type.IsArray);

        private static object Unwrap(object registered) => registered is Lazy<object> lazy ? lazy.Value : registered;

        public object Build(Type type)
        {
            if (type.IsAbstract || type.IsInterface)
                throw new InvalidOperationException($"Nothing is registered for {type.FullName}.");
            var constructor = type.GetConstructors()
                                  .Where(c => c.GetParameters().All(p => CanResolve(p.ParameterType)))
                                  .OrderByDescending(c => c.GetParameters().Length)
                                  .FirstOrDefault()
                              ?? throw new InvalidOperationException($"{type.FullName} has no constructor that can be served.");
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        /// <summary>
        /// Constructs every [Plugin] class of the given assemblies, as the host does at start, each
        /// with its own context whose content folder is named after its assembly.
        /// </summary>
        public List<object> StartPlugins(IEnumerable<Assembly> assemblies, string contentRoot) =>
            assemblies.SelectMany(LoadableTypes)
                      .Where(t => t.GetCustomAttribute<PluginAttribute>() != null)
                      .Select(t =>
                      {
                          var name = t.Assembly.GetName().Name;
                          RegisterInstance(new Finkit.ManicTime.Plugins.PluginContext { Spec = name, ContentDir = System.IO.Path.Combine(contentRoot, name) });
                          return Build(t);
                      })
                      .ToList();

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();
    }
}

namespace Finkit.ManicTime.Shared.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>();
    }
}
