using Microsoft.Practices.Prism.Events;
using Unity;
using Unity.Lifetime;

namespace CalneVio.Common.Extensions
{
    public static class CoreExtensions
    {
        /// <summary>
        /// Registers the core services in a new container, so that they can be resolved before the bootstrapper runs.
        /// </summary>
        public static IUnityContainer InstallCoreExtensions(this IUnityContainer container)
        {
            container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            return container;
        }
    }
}
