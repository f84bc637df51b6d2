// Stand-in for MvvmCross 3 (Cirrious.CrossCore): the static IoC container Mvx, with constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Cirrious.CrossCore
{
    public static class Mvx
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        public static void ClearAll()
        {
            lock (_lock)
            {
                _resolvers.Clear();
            }
        }

        public static TService Resolve<TService>() where TService : class
        {
            return (TService)Resolve(typeof(TService));
        }

        // Registered types resolve through their registration; other concrete classes are constructed.
        public static object Resolve(Type type)
        {
            Func<object> resolver;
            lock (_lock)
            {
                _resolvers.TryGetValue(type, out resolver);
            }
            if (resolver != null)
            {
                return resolver();
            }
            if (type.IsInterface || type.IsAbstract || !type.IsClass || type == typeof(string))
            {
                throw new InvalidOperationException(string.Format("Mvx: nothing is registered for {0}", type.FullName));
            }
            return IocConstruct(type);
        }

        public static bool TryResolve<TService>(out TService service) where TService : class
        {
            service = CanResolve<TService>() ? Resolve<TService>() : null;
            return service != null;
        }

        public static bool CanResolve<TService>() where TService : class
        {
            return IsRegistered(typeof(TService));
        }

        public static bool IsRegistered(Type type)
        {
            lock (_lock)
            {
                return _resolvers.ContainsKey(type);
            }
        }

        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            Register(typeof(TInterface), () => instance);
        }

        public static void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            Register(typeof(TInterface), new LazySingleton(constructor).Get);
        }

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            RegisterSingleton<TInterface>(() => IocConstruct<TType>());
        }

        public static void RegisterType(Type from, Type to)
        {
            Register(from, () => IocConstruct(to));
        }

        public static T IocConstruct<T>() where T : class
        {
            return (T)IocConstruct(typeof(T));
        }

        // Uses the public constructor with the most parameters that are all registered (or optional);
        // failing that, the longest one, resolving each parameter (so a missing service is named).
        public static object IocConstruct(Type type)
        {
            var ctors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).ToList();
            if (ctors.Count == 0)
            {
                throw new InvalidOperationException(string.Format("Mvx: {0} has no public constructor", type.FullName));
            }
            var ctor = ctors.FirstOrDefault(c => c.GetParameters().All(p => p.HasDefaultValue || IsRegistered(p.ParameterType))) ?? ctors[0];
            var args = ctor.GetParameters()
                .Select(p => p.HasDefaultValue && !IsRegistered(p.ParameterType) ? p.DefaultValue : Resolve(p.ParameterType))
                .ToArray();
            try
            {
                return ctor.Invoke(args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static void Register(Type type, Func<object> resolver)
        {
            lock (_lock)
            {
                _resolvers[type] = resolver;
            }
        }

        private sealed class LazySingleton
        {
            private readonly Func<object> _constructor;
            private object _instance;
            private bool _constructing;

            public LazySingleton(Func<object> constructor)
            {
                _constructor = constructor;
            }

            public object Get()
            {
                lock (this)
                {
                    if (_instance == null)
                    {
                        if (_constructing)
                        {
                            throw new InvalidOperationException("Mvx: circular dependency while constructing a singleton");
                        }
                        _constructing = true;
                        try
                        {
                            _instance = _constructor();
                        }
                        finally
                        {
                            _constructing = false;
                        }
                    }
                    return _instance;
                }
            }
        }
    }
}
