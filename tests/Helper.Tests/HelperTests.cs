/*
 * Tests for the desktop helper process: a WCF round trip from a client channel into the helper's
 * event aggregator, a failed channel request when nothing hosts the named service, and the tray
 * icon service. The tray tests check that the hidden window's view model reads its icon, tooltip
 * and menu from that service, and which menu items each window state gives.
 */
using System;
using System.Linq;
using System.Threading;
using CalneVio.Common.Extensions;
using CalneVio.Common.Utils;
using CalneVio.Services.WindowState;
using CalneVioHelper;
using CalneVioHelper.Common;
using CalneVioHelper.ViewModel;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Xunit;

namespace Helper.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// The client connects by this name after DesktopHelperApplication has been initialized; a
        /// name nothing hosts gives no channel, as the second test shows.
        /// </summary>
        private const string HelperService = "CalneVioHelper.DesktopHelperApplication";

        [Fact]
        public void TheDesktopProgramTellsTheHelperItsWindowStateOverWcf()
        {
            IUnityContainer container = new UnityContainer().InstallCoreExtensions();
            container.RegisterType<IRegionManager, RegionManager>();
            DesktopWindowState? received = null;
            // The handler may run after NotifyDesktopWindowStateChange returns, so the test waits
            // on this event before reading received.
            ManualResetEventSlim done = new ManualResetEventSlim();
            // Subscribing before Initialize and before the call makes sure the handler is in place
            // by the time the message arrives.
            container.Resolve<IEventAggregator>().GetEvent<WindowStateChangeRequested>().Subscribe(state => { received = state; done.Set(); });
            container.Resolve<DesktopHelperApplication>().Initialize();

            using (ChannelFactoryClient<IDesktopHelperChannel> client = new ChannelFactoryClient<IDesktopHelperChannel>(HelperService, true))
            {
                IDesktopHelperChannel channel;
                Assert.True(client.TryGetChannel(out channel));
                channel.NotifyDesktopWindowStateChange(DesktopWindowState.Minimized);
            }

            // A false here means the message never reached the subscriber within ten seconds.
            Assert.True(done.Wait(10000));
            Assert.Equal(DesktopWindowState.Minimized, received);
        }

        [Fact]
        public void NoChannelWithoutAHost()
        {
            using (ChannelFactoryClient<IDesktopChannel> client = new ChannelFactoryClient<IDesktopChannel>("Tests.NobodyHostsThis", true))
            {
                IDesktopChannel channel;
                Assert.False(client.TryGetChannel(out channel));
            }
        }

        [Fact]
        public void TheWindowModelMirrorsTheTrayIconService()
        {
            IUnityContainer container = new UnityContainer();
            TrayIconService tray = new TrayIconService(container);
            // Registering this instance means the view model, built from the same container, gets
            // this very object.
            container.RegisterInstance(tray);
            DesktopHelperHiddenWindowViewModel viewModel = new DesktopHelperHiddenWindowViewModel(container);
            Assert.Equal(tray.Text, viewModel.TrayToolTip);

            // These changes come after the view model was made, so the assertions show it reflects
            // the service's current values, not the ones it saw at construction.
            tray.Icon = "pack://application:,,,/Other.ico";
            tray.Text = "Syncing";
            // In Main state the menu holds only the close item, as the next test also shows.
            tray.UpdateMenuItems(DesktopWindowState.Main);

            Assert.Equal("pack://application:,,,/Other.ico", viewModel.TrayIcon);
            Assert.Equal("Syncing", viewModel.TrayToolTip);
            Assert.Equal(new[] { tray.CloseMenuItem }, viewModel.TrayMenuItems.ToArray());
            Assert.True(viewModel.IsTrayIconVisible);
        }

        [Fact]
        public void TheMenuFollowsTheWindowState()
        {
            TrayIconService tray = new TrayIconService(new UnityContainer());

            // A new service starts with only the open item, the same list that Closed gives back.
            Assert.Equal(new[] { tray.OpenMenuItem }, tray.SortedMenuItems.ToArray());
            tray.UpdateMenuItems(DesktopWindowState.Minimized);
            // Minimized gives show and close, in that order.
            Assert.Equal(new[] { tray.ShowMenuItem, tray.CloseMenuItem }, tray.SortedMenuItems.ToArray());
            tray.UpdateMenuItems(DesktopWindowState.Main);
            Assert.Equal(new[] { tray.CloseMenuItem }, tray.SortedMenuItems.ToArray());
            tray.UpdateMenuItems(DesktopWindowState.Closed);
            Assert.Equal(new[] { tray.OpenMenuItem }, tray.SortedMenuItems.ToArray());
        }
    }
}
