/*
 * Hidden shell window that hosts the tray icon and carries out window state requests. It
 * subscribes to aggregator events, wires the tray service's commands to starting or showing the
 * main desktop program and closing it, and relays state changes to that program over a WCF
 * channel. Every request is also republished locally, so this window's own handler updates the
 * tray menu and, on Closed, runs the exit sequence. Showing the window immediately hides it again.
 */
namespace CalneVioHelper
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;

    using Microsoft.Practices.Prism.Events;
    using Unity;

    using Torrora.Common.Filesystem;
    using Torrora.Common.Utilities.Events;
    using CalneVio.Common;
    using CalneVio.Common.Constants;
    using CalneVio.Common.Utils;
    using CalneVio.Common.View;
    using CalneVio.Services.WindowState;
    using CalneVioHelper.Common;
    using CalneVioHelper.ViewModel;
    using TrayIcon = CalneVio.Common.TrayIcon;

    /// <summary>
    /// Interaction logic for DesktopHelperHiddenWindow.xaml
    /// </summary>
    public partial class DesktopHelperHiddenWindow : Window, IDesktopHelperWindow
    {
        private const string DesktopProcessName = "JaltaDex";
        private readonly IUnityContainer _unityContainer;
        private TrayIconService _trayIconService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DesktopHelperHiddenWindow"/> class.
        /// </summary>
        public DesktopHelperHiddenWindow(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
            InitializeComponent();
            var eventAggregator = unityContainer.Resolve<IEventAggregator>();
            eventAggregator.GetEvent<WindowStateChangeRequested>().Subscribe(OnWindowStateChangeRequest);
            eventAggregator.GetEvent<BalloonDisplayRequestEvent>().Subscribe(DisplayBalloon);
            // Registered under both the interface and its own type; App resolves the concrete type
            // after Run to show this instance.
            unityContainer.RegisterInstance<IDesktopHelperWindow>(this);
            unityContainer.RegisterInstance(this);

            var viewModel = new DesktopHelperHiddenWindowViewModel(unityContainer);
            DataContext = viewModel;
            // The view model is also registered under its base type, so code resolving
            // WindowsFormHostViewModel gets this instance.
            _unityContainer.RegisterInstance<WindowsFormHostViewModel>(viewModel);
            IsVisibleChanged += OnIsVisibleChanged;
            _trayIconService = unityContainer.Resolve<TrayIconService>();
            _trayIconService.DoubleClickCommand = new CommandBase(ShowDesktopSoftware);
            _trayIconService.OpenMenuItem.Command = _trayIconService.DoubleClickCommand;
            _trayIconService.CloseMenuItem.Command = new CommandBase(CloseDesktopSoftware);
            _trayIconService.ShowMenuItem.Command = _trayIconService.DoubleClickCommand;
            // The controller copied the tray service's command while the view model was being
            // built, before it was assigned above, so the view model gets its own command here.
            viewModel.DoubleClickCommand = new CommandBase(ShowDesktopSoftware);
        }

        private void DisplayBalloon(BalloonDisplayRequest request)
        {
            Dispatcher.InvokeHandler(() =>
            {
                // A custom balloon takes precedence; the return keeps the standard tip from also
                // being shown.
                if (request.CustomBalloon != null)
                {
                    NotifyIcon.ShowCustomBalloon(new MessageBalloonPopupView(request.CustomBalloon), PopupAnimation.Fade, 5000);
                    return;
                }

                NotifyIcon.ShowBalloonTip(request.Title, request.Message, TrayIcon.BalloonIcon.Info);
            });
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Every time the window turns visible, Hide is queued on the dispatcher, so App's Show
            // leaves the window hidden while the tray icon keeps working.
            if (IsVisible)
            {
                Dispatcher.InvokeHandler(Hide);
            }
        }

        private void OnWindowStateChangeRequest(DesktopWindowState state)
        {
            if (state == DesktopWindowState.Closed)
            {
                // Any Exiting subscriber may set Cancel to keep the process running; only when
                // none does are ApplicationExit raised and the window closed.
                var eventArgs = new CancelEventArgs(false);
                Eventer.Raise(this, Exiting, eventArgs);
                if (!eventArgs.Cancel)
                {
                    Eventer.Raise(this, ApplicationExit);
                    Close();
                }
            }
            // Runs for every state, including a cancelled close, so the tray menu always reflects
            // the latest request.
            _trayIconService.UpdateMenuItems(state);
        }

        /// <summary>
        /// Occurs when exiting the application.
        /// </summary>
        public event EventHandler<CancelEventArgs> Exiting;

        private void ShowDesktopSoftware(object arg)
        {
            // When the desktop program is already running, it is asked to show its main window
            // instead of a second copy being started.
            if (ProcessHelper.IsProcessRunning(DesktopProcessName))
            {
                RequestWindowStateChange(DesktopWindowState.Main);
                return;
            }
            // The executable is expected in the same folder as the entry assembly.
            var processInvocationPath = new FilePath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "JaltaDex.exe"));
            processInvocationPath.StartProcess();
        }

        private void CloseDesktopSoftware(object arg)
        {
            RequestWindowStateChange(DesktopWindowState.Closed);
        }

        private void RequestWindowStateChange(DesktopWindowState windowState)
        {
            //Note: Request Window State.
            try
            {
                // Any failure to reach the desktop program's channel is swallowed, since the
                // request is still applied locally below.
                using (var factory = new ChannelFactoryClient<IDesktopChannel>(WcfConstants.DesktopChannelEndpoint, true))
                {
                    IDesktopChannel client;
                    if (factory.TryGetChannel(out client))
                    {
                        client.RequestWindowStateChange(windowState); //- Blocking call
                    }
                }
            }
            catch (Exception)
            {
                //Note: We're not concerned with failures here.
            }
            finally
            {
                // In finally, so the request is published even when the channel is missing or the
                // call throws; OnWindowStateChangeRequest receives it through the subscription
                // made in the constructor.
                var eventAggregator = _unityContainer.Resolve<IEventAggregator>();
                eventAggregator.GetEvent<WindowStateChangeRequested>().Publish(windowState);
            }
        }

        /// <summary>
        /// Occurs when exiting the application.
        /// </summary>
        public event EventHandler ApplicationExit;

    }
}
