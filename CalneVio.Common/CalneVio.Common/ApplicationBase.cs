/*
 * Base for Prism modules: it stores the region manager and Unity container received in the
 * constructor and passes Prism's Initialize call on to the subclass.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace CalneVio.Common
{
    /// <summary>
    /// A module of the application: the bootstrapper resolves it and initializes it.
    /// </summary>
    public abstract class ApplicationBase : IModule
    {
        protected ApplicationBase(IRegionManager regionManager, IUnityContainer unityContainer)
        {
            RegionManager = regionManager;
            UnityContainer = unityContainer;
        }

        protected IRegionManager RegionManager { get; private set; }
        protected IUnityContainer UnityContainer { get; private set; }

        /// <summary>
        /// The IModule entry point; subclasses put their start-up work in InitializeApplication,
        /// which runs once for each Initialize call.
        /// </summary>
        public void Initialize()
        {
            InitializeApplication();
        }

        public abstract void InitializeApplication();
    }
}
