/*
 * Prism Unity bootstrapper for the helper. It builds its container up front so App can read it
 * before Run. That same container is then handed to Prism. It lists the DesktopHelperApplication
 * module plus a modules folder for discovery, and creates a single hidden window as the shell.
 */
namespace CalneVioHelper
{
    using System.IO;
    using System.Reflection;
    using System.Windows;

    using Microsoft.Practices.Prism.Modularity;
    using Microsoft.Practices.Prism.UnityExtensions;
    using Unity;

    using Torrora.Common.Filesystem;
    using CalneVio.Common.Constants;
    using CalneVio.Common.Extensions;

    class DesktopHelperBootstrapper : UnityBootstrapper
    {
        private readonly IUnityContainer _container;
        private DesktopHelperHiddenWindow _desktopHelperHiddenWindow;

        public DesktopHelperBootstrapper()
        {
            // The application data folder is created before anything else in the container can
            // depend on it.
            ConstantFolders.ApplicationData.EnsureExists();
            _container = new UnityContainer();
            _container.InstallCoreExtensions();
        }

        /// <summary>
        /// Allows for provision of a Module Catalog from Configuration, Code, Xaml etc
        /// </summary>
        /// <returns>An <see cref="IModuleCatalog"/></returns>
        protected override IModuleCatalog CreateModuleCatalog()
        {
            var directoryCatalog = new DirectoryModuleCatalog();
            directoryCatalog.AddModule("CalneVioHelper.DesktopHelperApplication", typeof(DesktopHelperApplication).AssemblyQualifiedName);
            // Besides the module added above, modules are discovered from the DesktopHelperModules
            // folder beside the entry assembly.
            directoryCatalog.ModulePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "DesktopHelperModules");
            return directoryCatalog;
        }

        public IUnityContainer Container
        {
            get { return _container; }
        }

        /// <summary>
        /// Returns the container to use.  Override this method to customize how the container is created.
        /// </summary>
        protected override IUnityContainer CreateContainer()
        {
            // Returning the prebuilt container makes Prism use the same instance App already
            // stored in Resolver.
            return _container;
        }

        protected override DependencyObject CreateShell()
        {
            // Cached, so repeated shell requests return the one window instead of building a
            // second.
            if(_desktopHelperHiddenWindow == null)
            {
                _desktopHelperHiddenWindow = new DesktopHelperHiddenWindow(_container);
            }
            return _desktopHelperHiddenWindow;
        }
    }
}
