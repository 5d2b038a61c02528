// Stand-in for MvvmCross IoC: the Mvx.IoCProvider container with singletons, lazy singletons,
// type registrations, constructor injection and the CreatableTypes registration chain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross
{
    /// <summary>
    /// Entry point to the process-wide container.
    /// </summary>
    public static class Mvx
    {
        /// <summary>
        /// Here the container is made on first read, while in MvvmCross Mvx.IoCProvider stays null
        /// until MvxIoCProvider.Initialize has been called.
        /// </summary>
        public static MvvmCross.IoC.IMvxIoCProvider IoCProvider => MvvmCross.IoC.MvxIoCProvider.Instance;
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterSingleton(Type interfaceType, object instance);
        void RegisterSingleton(Type interfaceType, Func<object> constructor);
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterType(Type fromType, Type toType);
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
    }

    public class MvxIoCResolveException : Exception
    {
        public MvxIoCResolveException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Simple container. Registrations are factories; singletons and lazy singletons share one
    /// instance, type registrations build a new one on every resolve.
    /// </summary>
    public class MvxIoCProvider : IMvxIoCProvider
    {
        private static MvxIoCProvider _instance;
        private static readonly object _instanceLock = new object();
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        private readonly object _lock = new object();

        /// <summary>
        /// The current container, created on first use when nobody called Initialize.
        /// </summary>
        public static MvxIoCProvider Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    return _instance ?? (_instance = new MvxIoCProvider());
                }
            }
        }

        /// <summary>
        /// Creates a fresh container and makes it Mvx.IoCProvider.
        /// </summary>
        public static IMvxIoCProvider Initialize()
        {
            // Each call here replaces the container and drops every registration made so far,
            // whereas the MvvmCross Initialize returns the existing container when there is one.
            lock (_instanceLock)
            {
                _instance = new MvxIoCProvider();
                return _instance;
            }
        }

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            RegisterSingleton(typeof(TInterface), instance);
        }

        public void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            RegisterSingleton(typeof(TInterface), () => constructor());
        }

        public void RegisterSingleton(Type interfaceType, object instance)
        {
            Set(interfaceType, () => instance);
        }

        public void RegisterSingleton(Type interfaceType, Func<object> constructor)
        {
            Set(interfaceType, Once(constructor));
        }

        /// <summary>
        /// Builds on first call and keeps the instance; a failed build is tried again next time.
        /// </summary>
        public static Func<object> Once(Func<object> constructor)
        {
            object instance = null;
            var gate = new object();
            return () =>
            {
                lock (gate)
                {
                    return instance ?? (instance = constructor());
                }
            };
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            RegisterSingleton(typeof(TInterface), () => IoCConstruct(typeof(TType)));
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
        {
            RegisterType(typeof(TFrom), typeof(TTo));
        }

        public void RegisterType(Type fromType, Type toType)
        {
            Set(fromType, () => IoCConstruct(toType));
        }

        public bool CanResolve<T>() where T : class
        {
            return CanResolve(typeof(T));
        }

        public bool CanResolve(Type type)
        {
            lock (_lock)
            {
                if (_factories.ContainsKey(type))
                    return true;
            }
            return IsConstructible(type);
        }

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            Func<object> factory;
            lock (_lock)
            {
                _factories.TryGetValue(type, out factory);
            }
            if (factory != null)
                return factory();
            // Unlike MvvmCross, whose Resolve and CanResolve answer only for registered types,
            // this builds any public concrete class with a public constructor on demand. A missing
            // registration therefore goes unnoticed here, and constructor parameters of such
            // unregistered types are filled as well.
            if (IsConstructible(type))
                return IoCConstruct(type);
            throw new MvxIoCResolveException("Failed to resolve type " + type.FullName);
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var ok = TryResolve(typeof(T), out object value);
            resolved = value as T;
            return ok && resolved != null;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            resolved = null;
            if (!CanResolve(type))
                return false;
            try
            {
                resolved = Resolve(type);
                return resolved != null;
            }
            catch (MvxIoCResolveException)
            {
                return false;
            }
        }

        public T IoCConstruct<T>() where T : class
        {
            return (T)IoCConstruct(typeof(T));
        }

        /// <summary>
        /// Builds the type with the public constructor that has the most parameters this
        /// container can supply (optional parameters it cannot supply take their defaults).
        /// </summary>
        public object IoCConstruct(Type type)
        {
            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);
            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                if (!parameters.All(p => p.HasDefaultValue || CanResolve(p.ParameterType)))
                    continue;
                var args = parameters
                    .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                    .ToArray();
                try
                {
                    return constructor.Invoke(args);
                }
                catch (TargetInvocationException e)
                {
                    throw new MvxIoCResolveException("Failed to construct " + type.FullName, e.InnerException);
                }
            }
            throw new MvxIoCResolveException("No constructor of " + type.FullName + " can be satisfied");
        }

        private void Set(Type type, Func<object> factory)
        {
            lock (_lock)
            {
                _factories[type] = factory;
            }
        }

        private static bool IsConstructible(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type)
                && type.GetConstructors().Length > 0;
        }
    }

    /// <summary>
    /// A concrete type and the service types it is registered under.
    /// </summary>
    public class ServiceTypeAndImplementationTypePair
    {
        public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
        {
            ServiceTypes = serviceTypes;
            ImplementationType = implementationType;
        }

        public List<Type> ServiceTypes { get; }
        public Type ImplementationType { get; }
    }

    /// <summary>
    /// The CreatableTypes().EndingWith(..).AsInterfaces().RegisterAsLazySingleton() chain.
    /// </summary>
    public static class MvxTypeExtensions
    {
        /// <summary>
        /// Non-abstract, non-generic classes of the assembly with a public constructor.
        /// </summary>
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
        {
            return assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters)
                .Where(t => t.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Length > 0);
        }

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string suffix)
        {
            return types.Where(t => t.Name.EndsWith(suffix, StringComparison.Ordinal));
        }

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
        {
            return types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));
        }

        /// <summary>
        /// One lazily built instance per implementation type, shared by all its service types.
        /// </summary>
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            var ioc = Mvx.IoCProvider;
            foreach (var pair in pairs)
            {
                var implementation = pair.ImplementationType;
                var once = MvxIoCProvider.Once(() => ioc.IoCConstruct(implementation));
                foreach (var serviceType in pair.ServiceTypes)
                    ioc.RegisterSingleton(serviceType, once);
            }
        }
    }
}
