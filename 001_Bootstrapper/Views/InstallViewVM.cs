/*
 * Shows three install features built from the detected package states and turns the user's choices
 * into a planned install. ActivateView rebuilds the features on each showing. DoInstall applies
 * the lock-step rule of PackageStateSet and prepares the progress and finish views of the owning
 * MainWindowVM. It gives the progress view a delegate that sets engine variables and plans the
 * install, then switches to that view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bootstrapper.Views
{
    /// <summary>
    /// The install options: each feature with its state, then the install through the progress view.
    /// </summary>
    public class InstallViewVM : ExplicitViewModelBase, IView
    {
        private readonly InstallViewV m_view;
        private readonly MainWindowVM m_owner;
        private readonly BootstrapperApplication m_bootstrapper;
        private readonly PackageStateSet m_packageStateSet;
        private List<FeatureItem> m_features;

        public InstallViewVM(MainWindowVM owner, BootstrapperApplication ba, PackageStateSet packageStateSet)
        {
            m_owner = owner;
            m_bootstrapper = ba;
            m_packageStateSet = packageStateSet;
            InstallCommand = new CommandBase(p => DoInstall());
            // The view is built once and keeps this model as its data context across every
            // activation.
            m_view = new InstallViewV() { DataContext = this };
        }

        public override object View { get { return m_view; } }

        public List<FeatureItem> Features
        {
            get { return m_features; }
            private set
            {
                m_features = value;
                RaisePropertyChanged("Features");
            }
        }

        public FeatureItem LinkFeature { get; private set; }
        public FeatureItem BlendFeature { get; private set; }
        public FeatureItem DriverFeature { get; private set; }

        public ICommand InstallCommand { get; private set; }

        public void ActivateView()
        {
            // Built afresh on each activation, so states detected since the last showing apply,
            // and earlier checkbox choices do not carry over.
            LinkFeature = NewFeature(Strings.InstallView_LinkFeature, Strings.InstallView_LinkFeatureDesc, m_packageStateSet.PkgLink);
            BlendFeature = NewFeature(Strings.InstallView_BlendFeature, Strings.InstallView_BlendFeatureDesc, m_packageStateSet.PkgBlend);
            // Windows NT versions with a major number below 6 get Blend shown as unsupported,
            // unchecked and disabled, whatever detect found.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major < 6)
            {
                BlendFeature.State = Strings.FeatureState_OSUnsupported;
                BlendFeature.IsChecked = BlendFeature.IsEnabled = false;
            }
            // The drivers come with the others.
            DriverFeature = NewFeature(Strings.InstallView_DriverFeature, Strings.InstallView_DriverFeatureDesc, m_packageStateSet.PkgDrivers);
            // This overrides what NewFeature chose: the drivers are always checked and locked,
            // even when already up to date.
            DriverFeature.IsChecked = true;
            DriverFeature.IsEnabled = false;
            // Assigned last because the three feature properties raise no change notice, and
            // Blend's State and IsEnabled are also set without one. The Features notice is what
            // brings the finished items to the view.
            Features = new List<FeatureItem> { LinkFeature, BlendFeature, DriverFeature };
        }

        public void DeactivateView()
        {
        }

        private static FeatureItem NewFeature(string name, string description, PackageState package)
        {
            // Installed gives up to date, unchecked and disabled. OutOfDate gives update, checked
            // and enabled. Unknown or NotInstalled gives install, checked and enabled.
            bool upToDate = package.Operation == PackageState.OperationType.Installed;
            return new FeatureItem
            {
                Name = name,
                Description = description,
                State = upToDate ? Strings.FeatureState_UpToDate
                    : package.Operation == PackageState.OperationType.OutOfDate ? Strings.FeatureState_Update : Strings.FeatureState_Install,
                IsChecked = !upToDate,
                IsEnabled = !upToDate
            };
        }

        private void DoInstall()
        {
            bool installLink = LinkFeature.IsChecked;
            bool installBlend = BlendFeature.IsChecked;
            // Read once here, and the same value feeds both the lock-step rule and the engine
            // variable.
            bool oldLinkInstalled = Util.IsOldLinkInstalled();
            // Lock step may turn on a feature the user left unchecked. The adjusted flags drive
            // both the engine variables and the success list.
            m_packageStateSet.HandleLockStepVersion(ref installLink, ref installBlend, oldLinkInstalled);

            // Only stored here: the engine variables are written and the install is planned when
            // the delegate is invoked, using the flag values captured now.
            m_owner.ProgressView.StartAction = delegate
            {
                // Each choice reaches the engine as 1 or 0.
                m_bootstrapper.Engine.NumericVariables["ChkFixNCM"] = oldLinkInstalled ? 1 : 0;
                m_bootstrapper.Engine.NumericVariables["ChkInstallLink"] = installLink ? 1 : 0;
                m_bootstrapper.Engine.NumericVariables["ChkInstallBlend"] = installBlend ? 1 : 0;
                m_bootstrapper.Engine.Plan(LaunchAction.Install);
            };
            m_owner.ProgressView.InstallTerminology = true;
            m_owner.ProgressView.PackageStateSet = m_packageStateSet;
            m_owner.FinishView.CompleteCaption = Strings.FinishView_Caption_Install;
            // Drivers are always listed; Link and Blend only when their adjusted flag is set. For
            // example, Link turned on by lock step is listed even though its box was unchecked.
            m_owner.FinishView.SuccessItems = new[] { installLink ? LinkFeature : null, installBlend ? BlendFeature : null, DriverFeature }
                .Where(f => f != null).Select(f => new SuccessItem { Name = f.Name }).ToList();
            // Comes last so the progress and finish views are configured before SetView activates
            // the progress view.
            m_owner.SetView(m_owner.ProgressView);
        }
    }

    /// <summary>
    /// One feature row. Only IsChecked raises a change notice, so the other properties must be set
    /// before the item reaches the view.
    /// </summary>
    public class FeatureItem : ViewModelBase
    {
        private bool m_isChecked;

        public string Name { get; set; }
        public string Description { get; set; }
        public string State { get; set; }
        public bool IsEnabled { get; set; }

        public bool IsChecked
        {
            get { return m_isChecked; }
            set
            {
                m_isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }
    }
}
