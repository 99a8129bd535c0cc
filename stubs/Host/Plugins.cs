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

        public void Register(Type type, object instance)
        {
            if (!_instances.TryGetValue(type, out var list))
                _instances[type] = list = new List<object>();
            list.Add(instance);
        }

        public T GetInstance<T>() => (T)Resolve(typeof(T));

        public IEnumerable<T> GetAllInstances<T>() =>
            _instances.GetValueOrDefault(typeof(T))?.Cast<T>() ?? Enumerable.Empty<T>();

        public T Build<T>() => (T)Build(typeof(T));

        public object Resolve(Type type)
        {
            if (_instances.TryGetValue(type, out var list))
                return list[^1];
            return Build(type);
        }

        public object Build(Type type)
        {
            if (type.IsAbstract || type.IsInterface)
                throw new InvalidOperationException($"Nothing is registered for {type.FullName}.");
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        /// <summary>Constructs every [Plugin] class of the given assemblies, as the host does at start.</summary>
        public List<object> StartPlugins(IEnumerable<Assembly> assemblies) =>
            assemblies.SelectMany(LoadableTypes)
                      .Where(t => t.GetCustomAttribute<PluginAttribute>() != null)
                      .Select(Build)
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
