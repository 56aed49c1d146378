/*
 * Restores the saved bounds and maximized state on construction and saves them on close, unless
 * the exit query vetoes closing. Minimizing to the tray hides the window; through the window state
 * service it reports Main on becoming visible and Closed once closed, and it obeys requests from
 * the event aggregator by showing or closing itself.
 */
namespace CalneVio.Shell.Views
{
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using Microsoft.Practices.Prism.Events;
    using Unity;
    using CalneVio.Common;
    using CalneVio.Common.Commands;
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.WindowState;
    using CalneVio.Shell.Dialogs;
    using CalneVio.Shell.ViewModel;

    /// <summary>
    /// The desktop's main window: shows the main view model's content where it was last left,
    /// goes to the tray helper when minimized to the tray, and tells the helper its state.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly WindowSettings _windowSettings;

        public MainWindow(IUnityContainer unityContainer, MainWindowViewModel viewModel)
        {
            UnityContainer = unityContainer;
            InitializeComponent();
            DataContext = viewModel;

            // When the stored Position is Rect.Empty, the size and position from the XAML are
            // kept.
            _windowSettings = new WindowSettings(this);
            _windowSettings.Reload();
            if (_windowSettings.Position != Rect.Empty)
            {
                Left = _windowSettings.Position.Left;
                Top = _windowSettings.Position.Top;
                Width = _windowSettings.Position.Width;
                Height = _windowSettings.Position.Height;
            }
            // Only Maximized is restored; a window saved as minimized opens in its normal state.
            if (_windowSettings.State == WindowState.Maximized)
            {
                WindowState = WindowState.Maximized;
            }

            Closing += (s, e) =>
            {
                var query = new InternalCommands.QueryApplicationExitData();
                InternalCommands.QueryApplicationExit.Execute(query);
                if (!query.CanExit)
                {
                    // Something that must finish first (a shutdown blocker) keeps the program open.
                    e.Cancel = true;
                    unityContainer.Resolve<IDesktopEmbeddedViewService>().RaiseGlobalDesktopEmbeddedView(new DesktopCannotExitViewModel(query.Reason, () => { }));
                    return;
                }
                // RestoreBounds is stored instead of the current bounds, so a maximized window
                // keeps its normal size and position for the next start.
                _windowSettings.Position = RestoreBounds;
                _windowSettings.State = WindowState;
                _windowSettings.Save();
            };

            IWindowStateService windowStateService = unityContainer.Resolve<IWindowStateService>();
            InternalCommands.MinimizeToTrayCommand.RegisterCommand(new CommandBase(p =>
            {
                Hide();
                windowStateService.NotifyWindowStateChange(DesktopWindowState.Minimized);
            }));
            // ThreadOption.UIThread makes Prism call the handler on the UI thread, so Show, Close
            // and Activate run on the window's thread wherever the request is published.
            unityContainer.Resolve<IEventAggregator>().GetEvent<WindowStateChangeRequested>().Subscribe(OnWindowStateChangeRequested, ThreadOption.UIThread);
            IsVisibleChanged += (s, e) =>
            {
                if (IsVisible)
                {
                    windowStateService.NotifyWindowStateChange(DesktopWindowState.Main);
                }
            };
            Closed += (s, e) => windowStateService.NotifyWindowStateChange(DesktopWindowState.Closed);
        }

        public IUnityContainer UnityContainer { get; private set; }

        /// <summary>The tray helper asks to show the window or to close the program.</summary>
        private void OnWindowStateChangeRequested(DesktopWindowState windowState)
        {
            if (windowState == DesktopWindowState.Closed)
            {
                Close();
                return;
            }
            Show();
            // Show alone does not restore a minimized window, so the state is set to Normal before
            // activating.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        public IntPtr HWnd
        {
            // A new WindowInteropHelper is made on each read; before the window has a source the
            // handle is IntPtr.Zero.
            get { return new WindowInteropHelper(this).Handle; }
        }
    }
}
