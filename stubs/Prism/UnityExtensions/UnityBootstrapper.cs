// Stand-in for Prism 4's Unity bootstrapper (Microsoft.Practices.Prism.UnityExtensions); see stubs/Prism in the README.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Unity.Lifetime;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    /// <summary>
    /// Starts an application: creates the module catalog and the container, registers the event aggregator,
    /// region manager and catalog, creates the shell, then resolves and initializes each module.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        public IUnityContainer Container { get; protected set; }
        protected IModuleCatalog ModuleCatalog { get; set; }
        protected DependencyObject Shell { get; set; }

        public void Run()
        {
            ModuleCatalog = CreateModuleCatalog();
            Container = CreateContainer();
            ConfigureContainer();
            Shell = CreateShell();
            if (Shell != null)
            {
                RegionManager.SetRegionManager(Shell, Container.Resolve<IRegionManager>());
                InitializeShell();
            }
            InitializeModules();
        }

        protected virtual IUnityContainer CreateContainer()
        {
            return new UnityContainer();
        }

        protected virtual IModuleCatalog CreateModuleCatalog()
        {
            return new ModuleCatalog();
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance(ModuleCatalog);
            if (!Container.IsRegistered<IEventAggregator>())
            {
                Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            }
            if (!Container.IsRegistered<IRegionManager>())
            {
                Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
            }
        }

        protected virtual void InitializeModules()
        {
            ModuleCatalog.Initialize();
            foreach (ModuleInfo module in ModuleCatalog.Modules.ToList())
            {
                // Modules from a folder are loaded already (LoadFrom): find them among the loaded assemblies.
                Type type = Type.GetType(module.ModuleType,
                    name => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == name.FullName) ?? Assembly.Load(name), null, true);
                ((IModule)Container.Resolve(type)).Initialize();
            }
        }
    }
}
