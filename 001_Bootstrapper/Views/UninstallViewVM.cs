/*
 * Drives the uninstall screen. On activation it attaches a private PackageStateSet to the
 * bootstrapper engine and starts detection; when detection completes it builds the product list
 * shown here and the same list for the finish screen. The uninstall command hands a deferred start
 * action and the package set to the owner's progress view and switches to it, so the engine plan
 * is only requested when that view runs the action. Deactivation detaches the set from the engine.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;

namespace Bootstrapper.Views
{
    /// <summary>
    /// Lists the installed packages and starts the uninstall
    /// </summary>
    public class UninstallViewVM : ExplicitViewModelBase, IView
    {
        private UninstallViewV m_view;

        private List<string> m_uninstallAppsListMessageItems;
        private bool m_uninstallMessageReady = false;

        private MainWindowVM m_owner; // primarily for switching views
        private BootstrapperApplication m_bootstrapper;
        /// <summary>
        /// One set per view model, reused across activations and passed on to the progress view.
        /// </summary>
        private PackageStateSet m_packageStateSet = new PackageStateSet();

        #region Public data-binding properties

        public override object View { get { return m_view; } }

        public bool UninstallMessageReady
        {
            get
            {
                return m_uninstallMessageReady;
            }
            set
            {
                m_uninstallMessageReady = value;
                RaisePropertyChanged("UninstallMessageReady");
            }
        }

        public List<string> UninstallAppsListMessageItems
        {
            get
            {
                return m_uninstallAppsListMessageItems;
            }
            set
            {
                m_uninstallAppsListMessageItems = value;
                RaisePropertyChanged("UninstallAppsListMessageItems");
            }
        }

        public ICommand UninstallCommand { get; private set; }

        private void InitializeCommands()
        {
            UninstallCommand = new CommandBase(p => {
                DoUninstall();
            });
        }

        #endregion

        public UninstallViewVM(MainWindowVM owner, BootstrapperApplication ba)
        {
            m_owner = owner;
            m_bootstrapper = ba;
            InitializeCommands();
            m_view = new UninstallViewV() { DataContext = this };
        }

        private void DoUninstall()
        {
            // Stored rather than run, so the progress view decides when planning begins; both
            // variables are set before Plan so the plan sees them.
            m_owner.ProgressView.StartAction = delegate {
                    m_bootstrapper.Engine.StringVariables["ChkInstallLink"] = "1";
                    m_bootstrapper.Engine.StringVariables["ChkInstallBlend"] = "1";
                    m_bootstrapper.Engine.Plan(LaunchAction.Uninstall);
            };

            m_owner.ProgressView.InstallTerminology = false;
            m_owner.ProgressView.PackageStateSet = m_packageStateSet;
            // Overwrites any caption set earlier, so the finish screen shows the generic text
            // after an uninstall.
            m_owner.FinishView.CompleteCaption = Strings.FinishView_Caption_Generic;

            
            m_owner.SetView(m_owner.ProgressView);
        }

        #region IView Members

        public void ActivateView()
        {
            // Attach precedes PerformDetect so the set is connected to the engine when detection
            // begins; each activation repeats both steps.
            m_packageStateSet.AttachToEngine(m_bootstrapper);
            m_packageStateSet.PerformDetect(OnDetectComplete);
        }

        public void DeactivateView()
        {
            m_packageStateSet.DetachFromEngine();
        }

        #endregion

        private void OnDetectComplete()
        {
            List<string> items = new List<string>();
            List<SuccessItem> successItems = new List<SuccessItem>();

            // A package is listed unless detection marked it NotInstalled, so Unknown, Installed
            // and OutOfDate packages all appear.
            if (m_packageStateSet.PkgBlend.Operation != PackageState.OperationType.NotInstalled)
            {
                items.Add(Strings.PackageName_Blend);
                successItems.Add(new SuccessItem() { Name = Strings.PackageName_Blend });
            }

            if (m_packageStateSet.PkgLink.Operation != PackageState.OperationType.NotInstalled)
            {
                successItems.Add(new SuccessItem() { Name = Strings.PackageName_Link });
                items.Add(Strings.PackageName_Link);
                
            }

            // Drivers and the communication manager share one entry: with PkgDrivers NotInstalled
            // and PkgCommunicationManager Installed, the Drivers name is still added, and only
            // once.
            if ((m_packageStateSet.PkgDrivers.Operation != PackageState.OperationType.NotInstalled) ||
                (m_packageStateSet.PkgCommunicationManager.Operation != PackageState.OperationType.NotInstalled))
            {
                successItems.Add(new SuccessItem() { Name = Strings.PackageName_Drivers });
                items.Add(Strings.PackageName_Drivers);
            }

            // Both lists hold names in the same order, Blend, Link, Drivers, each only if present.
            UninstallAppsListMessageItems = items;
            m_owner.FinishView.SuccessItems = successItems;
            // Set last, after both lists are assigned, so anything bound to it sees the finished
            // list.
            UninstallMessageReady = true;
        }
    }
}
