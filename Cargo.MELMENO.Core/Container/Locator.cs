using System;
using Autofac;

namespace Cargo.MELMENO.Core.Container
{
    /// <summary>
    /// The app's one container over Autofac: everything is registered, then built once, and only
    /// resolved after that. Register gives a new instance per resolve, RegisterSingle one shared
    /// instance; constructors are injected, the one with the most resolvable parameters chosen.
    /// </summary>
    public class Locator
    {
        public static Locator Instance { get; } = new Locator();

        private readonly ContainerBuilder builder = new ContainerBuilder();
        private IContainer container;

        public void Register<TInterface, TImplementation>() where TImplementation : class, TInterface
        {
            builder.RegisterType<TImplementation>().As<TInterface>();
        }

        public void RegisterSingle<TInterface, TImplementation>() where TImplementation : class, TInterface
        {
            builder.RegisterType<TImplementation>().As<TInterface>().SingleInstance();
        }

        public void Register<T>() where T : class
        {
            builder.RegisterType<T>();
        }

        public void Build()
        {
            container = builder.Build();
        }

        public T Resolve<T>()
        {
            return container.Resolve<T>();
        }

        public object Resolve(Type type)
        {
            return container.Resolve(type);
        }
    }
}
