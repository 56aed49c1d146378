using System;
using System.ComponentModel;
using System.Windows.Threading;
using Bootstrapper.Views;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bootstrapper
{
    /// <summary>
    /// The main window's model: it holds the views, shows one at a time, and picks the first after detect:
    /// maintenance (uninstall) when something is installed or uninstall was asked for, the out-of-date error,
    /// or the EULA that leads to the install.
    /// </summary>
    public class MainWindowVM : ViewModelBase
    {
        /// <summary>
        /// Shared with InstallView, so the install options see what detect found.
        /// </summary>
        private readonly PackageStateSet m_packageStateSet = new PackageStateSet();
        private IView m_currentView;
        private int m_desiredWidth = 800;
        private int m_desiredHeight = 500;

        public MainWindowVM(BootstrapperApplication ba)
        {
            Bootstrapper = ba;
            ErrorView = new ErrorViewVM(this, ba);
            FinishView = new FinishViewVM(this, ba);
            ProgressView = new ProgressViewVM(this, ba);
            InstallView = new InstallViewVM(this, ba, m_packageStateSet);
            EulaView = new EulaViewVM(this, ba);
            UninstallView = new UninstallViewVM(this, ba);

            // Detect is started by the caller; the states are filled before OnDetectComplete runs.
            m_packageStateSet.AttachToEngine(ba);
            ba.DetectComplete += OnDetectComplete;
            // Returning Cancel from these progress and MSI messages is how a close request during
            // the install stops the engine.
            ba.ExecuteProgress += (s, e) => { if (App.CancelRequested) e.Result = Result.Cancel; };
            ba.ExecuteMsiMessage += (s, e) => { if (App.CancelRequested) e.Result = Result.Cancel; };
        }

        public BootstrapperApplication Bootstrapper { get; private set; }
        public ErrorViewVM ErrorView { get; private set; }
        public FinishViewVM FinishView { get; private set; }
        public ProgressViewVM ProgressView { get; private set; }
        public InstallViewVM InstallView { get; private set; }
        public EulaViewVM EulaView { get; private set; }
        public UninstallViewVM UninstallView { get; private set; }

        public IView CurrentView
        {
            get { return m_currentView; }
        }

        public int DesiredWidth
        {
            get { return m_desiredWidth; }
            set
            {
                m_desiredWidth = value;
                RaisePropertyChanged("DesiredWidth");
            }
        }

        public int DesiredHeight
        {
            get { return m_desiredHeight; }
            set
            {
                m_desiredHeight = value;
                RaisePropertyChanged("DesiredHeight");
            }
        }

        /// <summary>
        /// Shows the view on the bootstrapper's thread; a view may set another while it activates.
        /// </summary>
        public void SetView(IView view)
        {
            Dispatcher dispatcher = App.BootstrapperDispatcher;
            // Off the bootstrapper's thread, the call is posted there and returns at once, so the
            // view is not shown yet when SetView returns.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => SetView(view)));
                return;
            }
            if (m_currentView != null)
            {
                // The old view is deactivated before the new one becomes current.
                m_currentView.DeactivateView();
            }
            m_currentView = view;
            RaisePropertyChanged("CurrentView");
            // Activated after CurrentView is raised. If it calls SetView, that nested call
            // deactivates this view straight away.
            view.ActivateView();
        }

        /// <summary>
        /// The window does not close while the install runs: closing then asks for the install to be cancelled.
        /// </summary>
        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Only the progress view blocks closing; every other view lets the window close.
            if (m_currentView == ProgressView)
            {
                e.Cancel = true;
                App.CancelRequested = true;
            }
        }

        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // Unsubscribed so that a later detect, such as one from PerformDetect, does not pick
            // the first view again.
            Bootstrapper.DetectComplete -= OnDetectComplete;
            // From here on, no detect event changes the states; they stay as this detect left
            // them.
            m_packageStateSet.DetachFromEngine();

            bool uninstall = Bootstrapper.Command.Action == LaunchAction.Uninstall;
            // An uninstall command skips the version check, so a newer install can still be
            // removed.
            if (!uninstall && m_packageStateSet.InstallerOutOfDate)
            {
                ErrorView.InstallTerminology = true;
                ErrorView.SetError(Strings.Error_InstallerOutOfDate, "", 0);
                SetView(ErrorView);
            }
            else if (uninstall || (m_packageStateSet.PkgLink.Operation == PackageState.OperationType.Installed
                && m_packageStateSet.PkgBlend.Operation == PackageState.OperationType.Installed))
            {
                // Everything is installed and up to date: maintenance.
                SetView(UninstallView);
            }
            else
            {
                // Something is missing or out of date: the EULA comes first, then the install
                // options.
                SetView(EulaView);
            }
        }
    }
}
