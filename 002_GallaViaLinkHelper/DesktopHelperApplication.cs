namespace CalneVioHelper
{
    using System;
    using System.ServiceModel;

    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.Regions;
    using Unity;

    using CalneVio.Common;
    using CalneVio.Common.Constants;
    using CalneVio.Common.Utils;
    using CalneVio.Services.WindowState;
    using CalneVioHelper.Common;

    /// <summary>
    /// This is an implementation of the interface IDesktopHelperChannel.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DesktopHelperApplication : ApplicationBase, IDesktopHelperChannel
    {
        private ServiceHost _serviceHost;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Initializes a new instance of the <see cref="DesktopHelperApplication"/> class.
        /// </summary>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="unityContainer"> </param>
        public DesktopHelperApplication(IRegionManager regionManager, IUnityContainer unityContainer) : base(regionManager, unityContainer)
        {
            _eventAggregator = UnityContainer.Resolve<IEventAggregator>();

        }

        /// <summary>
        /// Registers this instance as a WCF service.
        /// </summary>
        public override void InitializeApplication()
        {
            var serviceUri = WcfUriBuilder.GenerateUri("CalneVioHelper.DesktopHelperApplication");
            _serviceHost = new ServiceHost(this, serviceUri);
            // The empty address places the endpoint at the service URI itself.
            _serviceHost.AddServiceEndpoint(typeof(IDesktopHelperChannel), WcfUriBuilder.CreateBinding(), string.Empty);
            // This must be set before Open, because the host configuration cannot change once
            // opened.
            _serviceHost.Authorization.ServiceAuthorizationManager = new SameUserAuthorization();
            _serviceHost.Open();
        }

        /// <summary>
        /// Notifies the desktop helper window change.
        /// </summary>
        /// <param name="windowState">State of the window.</param>
        public void NotifyDesktopWindowStateChange(DesktopWindowState windowState)
        {
            // With ConcurrencyMode.Multiple this may run on several service threads at once, not
            // on the UI thread.
            _eventAggregator.GetEvent<WindowStateChangeRequested>().Publish(windowState);
        }
    }
}
