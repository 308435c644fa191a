// Stand-in for Prism's container abstractions (Prism.Ioc), handing on to the Unity container.
using System;
using Unity;
using Unity.Lifetime;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry Register(Type from, Type to);

        IContainerRegistry Register(Type type, Func<object> factoryMethod);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public static class ContainerLocator
    {
        public static IContainerProvider Container { get; private set; }

        public static void SetContainerExtension(IContainerExtension container)
        {
            Container = container;
        }
    }

    /// <summary>
    /// RegisterForNavigation below registers only the view, as an object under the given name, and
    /// ignores TViewModel, whereas Prism also maps the view to that view model for its view-model
    /// locator.
    /// </summary>
    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T) provider.Resolve(typeof(T));

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance) => registry.RegisterInstance(typeof(T), instance);

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<T>(this IContainerRegistry registry, Func<T> factoryMethod) => registry.Register(typeof(T), () => factoryMethod());

        /// <summary>The view is registered as an object under the navigation target's name.</summary>
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name) => ((UnityContainerExtension) registry).Instance.RegisterType(typeof(object), typeof(TView), name);
    }

    /// <summary>
    /// The container: registrations and resolution are Unity's, so unregistered concrete classes
    /// resolve through their largest constructor and Func&lt;T&gt; parameters are injected.
    /// </summary>
    public class UnityContainerExtension : IContainerExtension
    {
        public UnityContainerExtension() : this(new UnityContainer())
        {
        }

        private UnityContainerExtension(IUnityContainer instance)
        {
            Instance = instance;
            Instance.RegisterInstance<IContainerExtension>(this);
            Instance.RegisterInstance<IContainerProvider>(this);
            Instance.RegisterInstance<IContainerRegistry>(this);
        }

        public IUnityContainer Instance { get; }

        public object Resolve(Type type) => Instance.Resolve(type);

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterSingleton(from, to);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.RegisterType(from, to);
            return this;
        }

        public IContainerRegistry Register(Type type, Func<object> factoryMethod)
        {
            Instance.RegisterFactory(type, _ => factoryMethod());
            return this;
        }

        public IContainerExtension CreateChild() => new UnityContainerExtension(Instance.CreateChildContainer());
    }
}
