/*
 * Builds the desktop program's Unity container under Prism's UnityBootstrapper, then its main
 * window. The container and its event aggregator exist from construction, before Prism's start-up
 * sequence. The sequence then reuses that container, registers the services as single instances,
 * and creates the shell with its view model already in place.
 */
namespace CalneVio.Shell
{
    using System.Windows;
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.UnityExtensions;
    using Unity;
    using Unity.Lifetime;
    using CalneVio.Common.Constants;
    using CalneVio.Common.Extensions;
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.Device;
    using CalneVio.Services.GalraTro;
    using CalneVio.Services.Interfaces;
    using CalneVio.Shell.Services;
    using CalneVio.Shell.ViewModel;
    using CalneVio.Shell.Views;
    using DeviceManager = CalneVio.Services.DeviceManager.DeviceManager;

    /// <summary>
    /// Builds the desktop's container: its services, the main view model and the main window.
    /// </summary>
    internal class Bootstrapper : UnityBootstrapper
    {
        public Bootstrapper()
        {
            ConstantFolders.ApplicationData.EnsureExists();
            // Created here instead of in CreateContainer, so code that runs before the
            // bootstrapper starts can already use it.
            Container = new UnityContainer();
            // The platform services that App.OnStartup creates before Run() publish through it.
            Container.RegisterInstance<IEventAggregator>(new EventAggregator());
        }

        protected override IUnityContainer CreateContainer()
        {
            // Hands Prism the existing container, so registrations made earlier are kept.
            return Container;
        }

        protected override void ConfigureContainer()
        {
            // Prism's own registrations come first; the services below are then added as one
            // instance per container.
            base.ConfigureContainer();
            Container.RegisterType<IDeviceManager, DeviceManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IGalraTroService, GalraTroService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRemoteFileAccessConfiguration, RemoteAccessConfiguration>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IComponentUpgradeService, ComponentUpgradeService>(new ContainerControlledLifetimeManager());
            // A single window, so resolving MainWindow again returns the same shell.
            Container.RegisterType<MainWindow>(new ContainerControlledLifetimeManager());
        }

        protected override DependencyObject CreateShell()
        {
            var mainWindowViewModel = new MainWindowViewModel();
            // Registered and given its content before the window is resolved, so a MainWindow
            // dependency on this view model receives this instance.
            Container.RegisterInstance(mainWindowViewModel);
            mainWindowViewModel.MainContent = new CaltaNoViewModel();
            return Container.Resolve<MainWindow>();
        }
    }
}
