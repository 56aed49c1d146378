/*
 * Links the desktop program and the tray helper over WCF in both directions. The constructor hosts
 * this same object as the service, so helper calls to RequestWindowStateChange are republished
 * through the event aggregator. NotifyWindowStateChange goes the other way: it opens a short-lived
 * client to the helper's endpoint for each call. Dispose closes the host only if it was opened.
 */
using System;
using System.ServiceModel;
using CalneVio.Common.Constants;
using CalneVio.Common.Utils;
using CalneVioHelper.Common;
using log4net;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// Hosts IDesktopChannel for the tray helper (its requests are published as WindowStateChangeRequested
    /// on the UI thread) and tells the helper the main window's state through IDesktopHelperChannel.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WindowStateService : IWindowStateService, IDesktopChannel, IDisposable
    {
        public const string DesktopHelperChannelEndpoint = "CalneVioHelper.DesktopHelperApplication";
        private static readonly ILog Log = LogManager.GetLogger(typeof(WindowStateService));
        private readonly IEventAggregator _eventAggregator;
        private readonly ServiceHost _serviceHost;

        public WindowStateService(IUnityContainer container)
        {
            _eventAggregator = container.Resolve<IEventAggregator>();
            try
            {
                // The host is given this instance rather than a type, which WCF allows only with
                // InstanceContextMode.Single as set above. ConcurrencyMode.Multiple lets helper
                // calls run at the same time on different threads.
                _serviceHost = new ServiceHost(this, WcfUriBuilder.GenerateUri(WcfConstants.DesktopChannelEndpoint));
                _serviceHost.AddServiceEndpoint(typeof(IDesktopChannel), WcfUriBuilder.CreateBinding(), string.Empty);
                _serviceHost.Authorization.ServiceAuthorizationManager = new SameUserAuthorization();
                _serviceHost.Open();
            }
            catch (CommunicationException e)
            {
                // If hosting fails, the program keeps running but gets no helper requests, and
                // _serviceHost may be null or left unopened, which Dispose checks for. Exceptions
                // other than CommunicationException propagate out of the constructor.
                Log.Error("The window state service could not be hosted", e);
            }
        }

        /// <summary>The tray helper asks for a state (show the main window, close the program).</summary>
        public void RequestWindowStateChange(DesktopWindowState windowState)
        {
            _eventAggregator.GetEvent<WindowStateChangeRequested>().Publish(windowState);
        }

        public void NotifyWindowStateChange(DesktopWindowState windowState)
        {
            try
            {
                // When TryGetChannel fails, nothing is sent and nothing is logged.
                using (ChannelFactoryClient<IDesktopHelperChannel> client = new ChannelFactoryClient<IDesktopHelperChannel>(DesktopHelperChannelEndpoint, true))
                {
                    IDesktopHelperChannel channel;
                    if (client.TryGetChannel(out channel))
                    {
                        channel.NotifyDesktopWindowStateChange(windowState);
                    }
                }
            }
            catch (CommunicationException e)
            {
                // Communication and timeout failures are only logged, so the caller never learns
                // that the helper was unreachable.
                Log.Warn("The tray helper could not be told the window state", e);
            }
            catch (TimeoutException e)
            {
                Log.Warn("The tray helper could not be told the window state", e);
            }
        }

        public void Dispose()
        {
            // A host that faulted or never opened is not closed.
            if (_serviceHost != null && _serviceHost.State == CommunicationState.Opened)
            {
                _serviceHost.Close();
            }
        }
    }
}
