/*
 * Backs a remote access settings screen that lists the current principal's peer devices and the
 * folders shared under the BBVL category. The constructor resolves a GalraTroService and an
 * IRemoteFileAccessConfiguration, captures the current principal, fills both lists and subscribes
 * to three change events; if resolution fails it logs and returns with those steps skipped. Device
 * and principal events go through InternalUpdateDevices to UpdateDevices, which rebuilds both
 * lists, while configuration events rebuild only the folders. AddFolder and RemoveFolder only
 * write and apply the configuration; the shown folders change when UpdateSharedFolders next runs.
 * State and the text properties are recomputed on every read, so each update raises change
 * notifications for all of them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Threading;
using CalneVio.Common;
using Torrora.Common.Filesystem;
using Unity;
using CalneVio.Services.Interfaces;
using CalneVio.Services.GalraTro;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Dialogs;
using Torrora.Common.Utilities;
using System.Windows;
using System.Windows.Threading;
using CalneVio.Shell.Resources;

namespace CalneVio.Shell.ViewModel
{
    public class RemoteAccessSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// Values returned by State; NotSignedIn is checked first, then LoadingDevices, then the
        /// device count picks among the rest.
        /// </summary>
        public enum StateType
        {
            NoDevicesLoaded,
            SingleDeviceLoaded,
            MultipleDevicesLoaded,
            NotSignedIn,
            LoadingDevices
        }

        /// <summary>
        /// Minimum gap, in minutes, between two RefreshDevices calls that reach the service; it is
        /// also the largest wait ever shown to the user.
        /// </summary>
        private const int c_RefreshTimerMinutes = 5;

        /// <summary>
        /// Mirror of SharedFolders used only for the duplicate check in AddFolder;
        /// UpdateSharedFolders clears and refills both together, and Contains depends on the
        /// equality of the IFolderPath implementation.
        /// </summary>
        private readonly HashSet<IFolderPath> _sharedFolders;
        private readonly IRemoteFileAccessConfiguration _remoteFileAccessConfiguration;
        /// <summary>
        /// Stays null when the resolved service is not a GalraTroService, which is why Dispose
        /// checks it.
        /// </summary>
        private GalraTroService _bbidService;
        /// <summary>
        /// Guarded by _lock and normally read through BBIDPrincipal; the constructor writes it
        /// directly, so no BBIDPrincipal notification is raised at construction.
        /// </summary>
        private IGalraTroPrincipal _currentPrincipal = null;
        /// <summary>
        /// Guards _currentPrincipal, the reset of _lastRefreshTime in the BBIDPrincipal setter and
        /// the list rebuild in UpdateDevices.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Set by UpdateDevices; while false, State reports LoadingDevices instead of a device
        /// count.
        /// </summary>
        private bool _principalPeerDevicesLoaded = false;
        private bool m_showDescriptiveText = true;
        /// <summary>
        /// MinValue makes the next RefreshDevices call pass the throttle at once, because the
        /// elapsed time is then far above five minutes.
        /// </summary>
        private DateTime _lastRefreshTime = DateTime.MinValue;

        public bool ShowDescriptiveText
        {
            get { return m_showDescriptiveText; }
            set
            {
                m_showDescriptiveText = value;
                OnPropertyChanged("ShowDescriptiveText");
            }
        }

        /// <summary>
        /// Order matters: a null principal wins over the loaded flag. Example: principal set, flag
        /// true and one device gives SingleDeviceLoaded; principal set and flag false gives
        /// LoadingDevices whatever the count.
        /// </summary>
        public StateType State
        {
            get
            {
                if (BBIDPrincipal == null)
                {
                    return StateType.NotSignedIn;
                }
                
                if (!_principalPeerDevicesLoaded)
                {
                    return StateType.LoadingDevices;
                }

                int numDevices = AvailableDevices.Count;
                if (numDevices == 0)
                {
                    return StateType.NoDevicesLoaded;
                }
                else if (numDevices == 1)
                {
                    return StateType.SingleDeviceLoaded;
                }
                else
                {
                    return StateType.MultipleDevicesLoaded;
                }
            }
        }

        /// <summary>
        /// Returns null for LoadingDevices and NoDevicesLoaded; the NoDevicesLoaded case is covered
        /// by DescriptiveTextAdditionalBullets instead.
        /// </summary>
        public string DescriptiveText
        {
            get
            {
                if (State == StateType.SingleDeviceLoaded || State == StateType.MultipleDevicesLoaded)
                {
                    return CalneVio.Shell.Resources.Language.RemoteAccessConfig_Settings_SelectDevices;
                }
                else if (State == StateType.NotSignedIn)
                {
                    return CalneVio.Shell.Resources.Language.RemoteAccessConfig_Common_NotSignedIn;
                }

                return null;
            }
        }

        /// <summary>
        /// Only NoDevicesLoaded yields an array, of two resource strings; every other state yields
        /// null.
        /// </summary>
        public string[] DescriptiveTextAdditionalBullets
        {
            get
            {
                switch (State)
                {
                    case StateType.NoDevicesLoaded:
                        {
                            return new string[] {
                                CalneVio.Shell.Resources.Language.RemoteAccessConfig_Common_AvailableZero_1_Bullet1,
                                CalneVio.Shell.Resources.Language.RemoteAccessConfig_Common_AvailableZero_2_Bullet2
                                };
                        }
                    case StateType.NotSignedIn:
                    case StateType.LoadingDevices:
                    case StateType.SingleDeviceLoaded:
                    case StateType.MultipleDevicesLoaded:
                    default:
                        {
                            return null;
                        }
                }
            }
        }

        internal RemoteAccessSettingViewModel()
        {
            IGalraTroService bbidService;

            AvailableDevices = new ObservableCollection<RemoteAccessDeviceViewModel>();
            SharedFolders = new ObservableCollection<IFolderPath>();
            _sharedFolders = new HashSet<IFolderPath>();
            // RemoveListCommand passes its command parameter straight to RemoveFolder, while the
            // other two commands ignore theirs.
            AddFolderCommand = new CommandBase(arg => AddFolder());
            RemoveListCommand = new CommandBase(RemoveFolder);
            RefreshDevicesCommand = new CommandBase(arg => RefreshDevices()); 

            try
            {
                // The as cast turns any other IGalraTroService implementation into null, which
                // ends construction early with no lists filled and no events subscribed.
                bbidService = App.Resolver.Resolve<IGalraTroService>();
                _bbidService = bbidService as GalraTroService;
                if (_bbidService == null)
                {
                    LogService.Logger.Error("[RemoteAccessSettingViewModel] Unable to resolve bbid service");
                    return;
                }
                _remoteFileAccessConfiguration = App.Resolver.Resolve<IRemoteFileAccessConfiguration>();
            }
            catch (Exception e)
            {
                LogService.Logger.Error("[RemoteAccessSettingViewModel] Error resolving bbid service", e);
                return;
            }

            // UpdateDevices takes this same lock again, which works because Monitor locks are
            // reentrant; the principal is captured first so the loaded flag is computed against
            // it, and events are subscribed only after the initial fill.
            lock (_lock)
            {
                _currentPrincipal = _bbidService.CurrentPrincipal;
                UpdateDevices();
                _bbidService.OnPrincipalPeerDevicesChanged += HandlePrincipalPeerDevicesChanged;
                _bbidService.OnCurrentPrincipalChanged += HandlePrincipalChanged;
                _remoteFileAccessConfiguration.ConfigurationChanged += OnConfigurationChanged;
            }
        }

        /// <summary>
        /// BeginInvoke queues the rebuild and returns at once, so the configuration's thread does
        /// not wait for the UI update.
        /// </summary>
        private void OnConfigurationChanged(object sender, EventArgs e)
        {
            //Since this is called from a background thread, we need to dispatch on the UI thread to update data bindings
            Dispatcher.BeginInvoke(new Action(UpdateSharedFolders));
        }

        /// <summary>
        /// Both collections are cleared before the query, so a null result leaves them empty, and
        /// an exception partway through leaves them partly filled and is only logged.
        /// </summary>
        private void UpdateSharedFolders()
        {
            try
            {
                SharedFolders.Clear();
                _sharedFolders.Clear();

                IEnumerable<IFolderPath> configuredFolders = _remoteFileAccessConfiguration
                    .GetSharedFolders(RemoteFileAccessCategory.BBVL);
                if (configuredFolders == null)
                {
                    return;
                }
                foreach (IFolderPath folder in configuredFolders)
                {
                    SharedFolders.Add(folder);
                    _sharedFolders.Add(folder);
                }
            }
            catch (Exception e)
            {
                LogService.Logger.Error("[RemoteAccessSettingViewModel] Error loading shared folders", e);
            }
        }

        /// <summary>
        /// A non-IFolderPath argument throws InvalidCastException, which is caught and logged; a
        /// null argument passes the cast and goes to RemoveSharedFolder as null.
        /// </summary>
        private void RemoveFolder(object argument)
        {
            try
            {
                IFolderPath toRemove = (IFolderPath)argument;
                _remoteFileAccessConfiguration
                    .RemoveSharedFolder(RemoteFileAccessCategory.BBVL, toRemove);
                _remoteFileAccessConfiguration.ApplyChanges();
            }
            catch (Exception e)
            {
                LogService.Logger.Error("[RemoteAccessSettingViewModel] Error removing shared folder", e);
            }
        }

        /// <summary>
        /// The dialog is shown outside the try block, so only configuration errors are caught and
        /// logged; cancelling or choosing an already listed folder returns without touching the
        /// configuration.
        /// </summary>
        private void AddFolder()
        {
            using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.Description = CalneVio.Shell.Resources.Language.RemoteAccessConfig_SelectFolder;
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();

                if (result != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                FolderPath selectedFolder = new FolderPath(dlg.SelectedPath);

                // Compares a new FolderPath against the configured IFolderPath objects, so the
                // check only matches when FolderPath equality agrees with theirs.
                if (_sharedFolders.Contains(selectedFolder))
                {
                    return;
                }

                try
                {
                    _remoteFileAccessConfiguration.AddSharedFolder(RemoteFileAccessCategory.BBVL, selectedFolder);
                    _remoteFileAccessConfiguration.ApplyChanges();
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("[RemoteAccessSettingViewModel] Error adding shared folder", e);
                }
            }
        }

        /// <summary>
        /// Rebuilds bound ObservableCollections, so it must run on the UI thread; the constructor
        /// calls it directly and event handlers reach it through InternalUpdateDevices.
        /// </summary>
        private void UpdateDevices()
        {
            lock (_lock)
            {
                UpdateSharedFolders();
                AvailableDevices.Clear();
                List<PrincipalPeerDevice> peerDevices = _bbidService.PrincipalPeerDevices;
                // Examples: no principal gives true, and State shows NotSignedIn anyway; a
                // principal with a null device list gives false, so LoadingDevices; a principal
                // with an empty list gives true, so NoDevicesLoaded.
                _principalPeerDevicesLoaded = (_currentPrincipal == null) ||
                    (_currentPrincipal != null && peerDevices != null);
                if (peerDevices != null)
                {
                    foreach (PrincipalPeerDevice peerDevice in peerDevices)
                    {
                        RemoteAccessDeviceViewModel peer = new RemoteAccessDeviceViewModel(peerDevice);
                        AvailableDevices.Add(peer);
                    }
                }
            }
            // Raised after the lock is released, so bindings that read State, which locks through
            // BBIDPrincipal, see the finished rebuild.
            OnPropertyChanged("AvailableDevices");
            OnPropertyChanged("State");
            OnPropertyChanged("DescriptiveText");
            OnPropertyChanged("DescriptiveTextAdditionalBullets");
        }

        private void HandlePrincipalPeerDevicesChanged(object sender, EventArgs e)
        {
            InternalUpdateDevices();
        }

        /// <summary>
        /// Runs at once when already on this view model's dispatcher thread; otherwise the update
        /// is queued on the application dispatcher and the calling event thread returns without
        /// waiting.
        /// </summary>
        private void InternalUpdateDevices()
        {
            if (Thread.CurrentThread == base.Dispatcher.Thread)
            {
                UpdateDevices();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateDevices();
                }));
            }
        }

        private void HandlePrincipalChanged(object sender, EventArgs e)
        {
            // The principal is updated before the device rebuild so the loaded flag is computed
            // for the new principal; the setter's notifications are raised on whatever thread
            // fired the event.
            BBIDPrincipal = _bbidService.CurrentPrincipal;
            InternalUpdateDevices();
        }

        /// <summary>
        /// Setting a different principal resets _lastRefreshTime to MinValue, so the refresh
        /// throttle starts over for the new principal.
        /// </summary>
        public IGalraTroPrincipal BBIDPrincipal
        {
            get
            {
                lock (_lock)
                {
                    return _currentPrincipal;
                }
            }

            private set
            {
                lock (_lock)
                {
                    // Both operands are interface-typed, so this is a reference comparison;
                    // reassigning the same object raises nothing.
                    if (value == _currentPrincipal)
                    {
                        return;
                    }

                    _currentPrincipal = value;
                    _lastRefreshTime = DateTime.MinValue;
                }
                OnPropertyChanged("BBIDPrincipal");
                OnPropertyChanged("State");
                OnPropertyChanged("DescriptiveText");
                OnPropertyChanged("DescriptiveTextAdditionalBullets");
            }
        }

        private void RefreshDevices()
        {
            // Example: a refresh 1.5 minutes ago gives 1.5 < 5, so the wait message shows
            // Ceiling(3.5) = 4 minutes remaining.
            TimeSpan time = DateTime.Now - _lastRefreshTime;
            if (time.TotalMinutes < c_RefreshTimerMinutes)
            {
                //We don't want users to be able to continue calling refresh, so we will block further hammering. 
                IDesktopEmbeddedViewService embeddedService = App.Resolver.Resolve<IDesktopEmbeddedViewService>();
                MessageBoxViewModel refreshMessageBox = new MessageBoxViewModel(MessageBoxType.Warning, 
                    MessageBoxButton.OK, 
                    (s, r) =>
                    {
                    }, 
                    "WaitForRefresh");
                refreshMessageBox.HeaderText = CalneVio.Shell.Resources.Language.WaitForNextRefreshRefreshHeader;
                // The clamp matters when the clock has moved back: an elapsed time of -2 minutes
                // gives Ceiling(7) = 7, cut down to 5.
                int remainingRefreshTime = (int)Math.Ceiling(c_RefreshTimerMinutes - time.TotalMinutes);
                if (remainingRefreshTime > c_RefreshTimerMinutes)
                {
                    remainingRefreshTime = c_RefreshTimerMinutes;
                }
                // The format receives the full interval first and the remaining minutes second.
                refreshMessageBox.MessageText = string.Format(CalneVio.Shell.Resources.Language.WaitForNextRefreshRefreshTextMinutes, c_RefreshTimerMinutes, remainingRefreshTime);
                embeddedService.RaiseGlobalDesktopEmbeddedView(refreshMessageBox);
            }
            else
            {
                // The blocker is held from the request until the service invokes the callback; the
                // callback's result value is not used.
                ScopedShutdownBlocker shutdownBlocker = new ScopedShutdownBlocker(Language.DesktopCannotShutdownReasonBbid);
                // Stamped before the request, so the throttle counts from when the refresh was
                // asked for, not when it finishes.
                _lastRefreshTime = DateTime.Now;
                _bbidService.RequestPeerDeviceUpdate(result =>
                {
                    shutdownBlocker.Dispose();
                });
            }
        }

        /// <summary>
        /// Assigned once in the constructor and afterwards only cleared and refilled, so bindings
        /// keep the same collection instances.
        /// </summary>
        public ObservableCollection<RemoteAccessDeviceViewModel> AvailableDevices { get; private set; }
        public ObservableCollection<IFolderPath> SharedFolders { get; private set; }
        
        public ICommand RemoveListCommand { get; private set; }
        public ICommand AddFolderCommand { get; private set; }
        public ICommand RefreshDevicesCommand { get; private set; }

        /// <summary>
        /// The null checks cover a constructor that returned early before resolving or subscribing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_bbidService != null)
                {
                    _bbidService.OnPrincipalPeerDevicesChanged -= HandlePrincipalPeerDevicesChanged;
                    _bbidService.OnCurrentPrincipalChanged -= HandlePrincipalChanged;
                }

                if (_remoteFileAccessConfiguration != null)
                {
                    _remoteFileAccessConfiguration.ConfigurationChanged -= OnConfigurationChanged;
                }
            }

            base.Dispose(disposing);
        }
    }
}
