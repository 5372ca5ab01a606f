// Stand-in for Prism's container abstraction (Prism is not served here): a small container that
// builds classes through their constructor with the most parameters, public or not.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
        T Resolve<T>();
        T Resolve<T>(string name);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to, string name = null);
        IContainerRegistry Register<TFrom, TTo>(string name = null) where TTo : TFrom;
        IContainerRegistry RegisterSingleton<T>();
        IContainerRegistry RegisterSingleton<TFrom, TTo>(string name = null) where TTo : TFrom;
        IContainerRegistry RegisterInstance<T>(T instance);
        IContainerRegistry RegisterForNavigation<T>(string name = null);
        bool IsRegistered(Type type, string name = null);
    }

    public class PrismContainer : IContainerProvider, IContainerRegistry
    {
        class Registration
        {
            public Type To;
            public bool Singleton;
            public object Instance;
        }

        readonly Dictionary<(Type, string), Registration> _registrations = new Dictionary<(Type, string), Registration>();
        readonly object _lock = new object();

        public PrismContainer()
        {
            RegisterInstance<IContainerProvider>(this);
            RegisterInstance<IContainerRegistry>(this);
        }

        public IContainerRegistry Register(Type from, Type to, string name = null)
        {
            lock (_lock) _registrations[(from, name)] = new Registration { To = to };
            return this;
        }

        public IContainerRegistry Register<TFrom, TTo>(string name = null) where TTo : TFrom => Register(typeof(TFrom), typeof(TTo), name);

        public IContainerRegistry RegisterSingleton<T>() => RegisterSingleton<T, T>();

        public IContainerRegistry RegisterSingleton<TFrom, TTo>(string name = null) where TTo : TFrom
        {
            lock (_lock) _registrations[(typeof(TFrom), name)] = new Registration { To = typeof(TTo), Singleton = true };
            return this;
        }

        public IContainerRegistry RegisterInstance<T>(T instance)
        {
            lock (_lock) _registrations[(typeof(T), null)] = new Registration { To = instance.GetType(), Singleton = true, Instance = instance };
            return this;
        }

        /// <summary>Views are registered as object under their name (the class name by default).</summary>
        public IContainerRegistry RegisterForNavigation<T>(string name = null) => Register(typeof(object), typeof(T), name ?? typeof(T).Name);

        public bool IsRegistered(Type type, string name = null)
        {
            lock (_lock) return _registrations.ContainsKey((type, name));
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public T Resolve<T>(string name) => (T)Resolve(typeof(T), name);

        public object Resolve(Type type) => Resolve(type, null);

        public object Resolve(Type type, string name)
        {
            Registration reg;
            lock (_lock) _registrations.TryGetValue((type, name), out reg);
            if (reg == null)
            {
                if (name != null)
                    throw new InvalidOperationException($"No registration of {type.Name} named {name}");
                return Build(type);
            }
            if (!reg.Singleton)
                return Build(reg.To);
            lock (reg)
            {
                if (reg.Instance == null)
                    reg.Instance = reg.To == type ? Build(reg.To) : Resolve(reg.To);
                return reg.Instance;
            }
        }

        object Build(Type type)
        {
            if (type.IsAbstract || type.IsInterface)
                throw new InvalidOperationException($"{type.FullName} is not registered");
            var ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException($"{type.FullName} has no constructor");
            var args = ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            return ctor.Invoke(args);
        }
    }

    public static class ContainerLocator
    {
        public static IContainerProvider Container { get; private set; }

        public static void SetContainer(IContainerProvider container) => Container = container;
    }
}
