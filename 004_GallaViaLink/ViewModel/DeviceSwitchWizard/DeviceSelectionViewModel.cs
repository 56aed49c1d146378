/*
 * Keeps a list of the attached USB devices that the device-switch wizard may pick from, and drives
 * the connection of whichever one is selected. The constructor subscribes to the connected and
 * disconnected events on the UI thread and then feeds every known device through the same
 * connected handler. Changes to a device's DefaultTransport are queued back onto the dispatcher,
 * where HandleDeviceUpdate adds the device to ConnectedDevices or removes it. Setting
 * SelectedDevice clears the approval and then either approves at once or calls RequestConnection;
 * the callback may run ExtraConnectionWork on a thread pool thread and always ends in
 * HandleConnectionUICompletion on the UI thread. Dispose detaches the event subscriptions and the
 * per-device handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Events;
using Unity;
using Torrora.Common.Filesystem;
using CalneVio.Common.Commands;
using CalneVio.Common.Constants;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Models;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    internal sealed class DeviceSelectionViewModel : ApplicationContentViewModel
    {
        #region private variable declrations

        /// <summary>
        /// Read through SelectedDeviceState, whose setter also raises change notifications for
        /// every property derived from it.
        /// </summary>
        private SelectedDeviceStateEnum _selectedDeviceState = SelectedDeviceStateEnum.NotSelected;
        /// <summary>
        /// Both tokens are kept so Dispose can unsubscribe, and they are nulled afterwards so a
        /// second Dispose skips the unsubscribe.
        /// </summary>
        private SubscriptionToken _deviceConnectedEventToken = null;
        private SubscriptionToken _deviceDisconnectedEventToken = null;
        /// <summary>
        /// True from RequestConnection until HandleConnectionUICompletion finishes; while it is
        /// true the SelectedDevice setter refuses changes.
        /// </summary>
        private bool _connectionInProgress = false;
        /// <summary>
        /// Set only during RefreshConnectedDevices, so approval changes made inside that loop do
        /// not raise OnDeviceChanged.
        /// </summary>
        private bool _inRefresh;
        private DeviceSelectionItemViewModel _selectedDevice;
        /// <summary>
        /// The selected item whose connection finished successfully; it is cleared whenever the
        /// selection changes.
        /// </summary>
        private DeviceSelectionItemViewModel _approvedSelectedDevice;
        private bool _isDeviceSelectionRequired;
        /// <summary>
        /// Devices whose PropertyChanged this instance has hooked, so Dispose and the disconnect
        /// handler can unhook them.
        /// </summary>
        private readonly List<IDevice> _subscribedDevices = new List<IDevice>();
        /// <summary>
        /// Filter that decides CanSelect for each item; a null filter accepts every device.
        /// </summary>
        private readonly System.Func<IDevice, bool> _acceptDeviceFunc; 

        #endregion

        #region public event handlers

        /// <summary>
        /// Raised on every real change of SelectedDevice, with null when the selection is cleared.
        /// </summary>
        public event NotifyDeviceChanged OnDeviceSelected;
        
        /// <summary>
        /// Raised from the ApprovedSelectedDevice setter, with null when the approval is removed.
        /// </summary>
        public event NotifyDeviceChanged OnDeviceChanged;

        /// <summary>
        /// Raised when a newly listed device has the same PIN as DefaultDevice but is a different
        /// instance and replaces it.
        /// </summary>
        public event NotifyDeviceChanged OnDefaultDeviceUpdated;

        #endregion

        #region public properties

        public IDevice DefaultDevice { get; private set; }

        public string AlertMessage { get; private set; }

        public string CaptionText { get; private set; }

        public string ExplainText { get; private set; }

        #endregion

        #region public properties

        #region UI specific properties

        /// <summary>
        /// Returns false for NotSelected, true for Connecting, and otherwise true only for
        /// PasswordRequired, through ShowConnectionError.
        /// </summary>
        public bool ShowStateDetail
        {
            get
            {
                if (_selectedDeviceState == SelectedDeviceStateEnum.NotSelected)
                {
                    return false;
                }

                if (_selectedDeviceState == SelectedDeviceStateEnum.Connecting)
                {
                    return true;
                }

                return ShowConnectionError;
            }
        }

        public SelectedDeviceStateEnum SelectedDeviceState 
        {
            get 
            {
                return _selectedDeviceState;
            }

            // The derived properties have no backing fields of their own, so every assignment
            // raises change notifications for all of them.
            set 
            {
                _selectedDeviceState = value;

                OnPropertyChanged("SelectedDeviceState");
                OnPropertyChanged("ShowStateDetail");
                OnPropertyChanged("ConnectionMessage");
                OnPropertyChanged("ShowConnectionWaitSpinner");
                OnPropertyChanged("ShowConnectionError");
            }
        }

        /// <summary>
        /// Maps the state to a localized message; NotSelected, Connected and any other unlisted
        /// state yield null.
        /// </summary>
        public string ConnectionMessage
        {
            get
            {
                switch (SelectedDeviceState) 
                {
                    case SelectedDeviceStateEnum.Connecting:
                        return Resources.Language.SelectedDeviceConnRequest;

                    case SelectedDeviceStateEnum.PasswordRequired:
                        return Resources.Language.SelectedDevicePwdRequired;

                    case SelectedDeviceStateEnum.ConnectionError:
                        return Resources.Language.SelectedDeviceConnError;

                    case SelectedDeviceStateEnum.OobeRequired:
                        return Resources.Language.SelectedDeviceConnErrorOobe;

                    case SelectedDeviceStateEnum.BackupRestoreBlocked:
                        return Resources.Language.SelectedDeviceBackupRestoreBlocked;

                    default:
                        return null;

                }
            }
        }

        public bool ShowConnectionWaitSpinner
        {
            get
            {
                return _selectedDeviceState == SelectedDeviceStateEnum.Connecting;
            }
        }

        /// <summary>
        /// True only for PasswordRequired; the other failure states do not turn it on.
        /// </summary>
        public bool ShowConnectionError
        {
            get
            {
                return _selectedDeviceState == SelectedDeviceStateEnum.PasswordRequired;
            }
        }

        #endregion

        /// <summary>
        /// Runs on a thread pool thread after a connection request that raised no exception; a
        /// non-null result is shown to the user before the device is approved.
        /// </summary>
        public delegate DeviceSelectionWarning ExtraConnectionWorkHandler(
            IDevice device);

        public delegate void NotifyDeviceChanged(IDevice device);

        /// <summary>
        /// When this is set, even a device that is already connected goes through RequestConnection
        /// so that the work still runs.
        /// </summary>
        public ExtraConnectionWorkHandler ExtraConnectionWork
        {
            get;
            set;
        }

        /// <summary>
        /// Filled in by HandleConnection and reset to null whenever the selection changes.
        /// </summary>
        public DeviceInfo DeviceInfo { get; set; }

        /// <summary>
        /// A new selection starts connecting only while this is true.
        /// </summary>
        public bool IsActive { get; set; }

        public bool ConnectionInProgress
        {
            get
            {
                return _connectionInProgress;
            }

            set 
            {
                _connectionInProgress = value;
                this.OnPropertyChanged("ConnectionInProgress");
            }
        }

        #endregion

        #region ctors
        
        /// <summary>
        /// The subscriptions use ThreadOption.UIThread, so the event handlers run on the UI thread
        /// like the seeding loop at the end of the constructor.
        /// </summary>
        internal DeviceSelectionViewModel(
            System.Func<IDevice, bool> acceptDeviceFunc,
            string alertMessage,
            string captionText,
            string explainText,
            IDevice preselectedDestinationDevice = null)
        {
            AlertMessage = alertMessage;
            CaptionText = captionText;
            ExplainText = explainText;

            IDeviceManager devManager = App.Resolver.Resolve<IDeviceManager>();
            IEventAggregator evAg = App.Resolver.Resolve<IEventAggregator>();
            _deviceConnectedEventToken =
                evAg.GetEvent<DeviceConnectedEvent>().Subscribe(
                    DeviceConnectedEventHandler, ThreadOption.UIThread);
            _deviceDisconnectedEventToken =
                evAg.GetEvent<DeviceDisconnectedEvent>().Subscribe(
                    DeviceDisconnectedEventHandler, ThreadOption.UIThread);

            _acceptDeviceFunc = acceptDeviceFunc;

            // This must run before the seeding loop so that an attached device matching the
            // preselected device is selected as it is listed.
            SetDefaultDevice(preselectedDestinationDevice);

            // Must exist before the loop, because DeviceConnectedEventHandler reads and adds to
            // this collection.
            ConnectedDevices =
                new ObservableCollection<DeviceSelectionItemViewModel>();

            // Every device the manager reports is replayed through the connected handler, which
            // skips devices that are inoperative or detached.
            foreach (var device in devManager.GetDevices(_ => true))
            {
                DeviceConnectedEventHandler(device);
            }
        }

        /// <summary>
        /// After the event and device handlers are detached, setting SelectedDevice to null clears
        /// the approval and raises OnDeviceSelected(null), unless a connection is in progress, in
        /// which case the setter returns without changing anything.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            IEventAggregator evAg =
                App.Resolver.Resolve<IEventAggregator>();

            if (_deviceConnectedEventToken != null)
            {
                evAg.GetEvent<DeviceConnectedEvent>().Unsubscribe(_deviceConnectedEventToken);
                _deviceConnectedEventToken = null;
            }

            if (_deviceDisconnectedEventToken != null)
            {
                evAg.GetEvent<DeviceDisconnectedEvent>().Unsubscribe(_deviceDisconnectedEventToken);
                _deviceDisconnectedEventToken = null;
            }

            foreach (var device in _subscribedDevices)
            { 
                device.PropertyChanged -=
                    OnDevicePropertyChanged;
            }
            _subscribedDevices.Clear();
            SelectedDevice = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Re-applies the filter to each listed item and re-selects the item holding DefaultDevice;
        /// the finally block resets _inRefresh even if a handler throws.
        /// </summary>
        public void RefreshConnectedDevices()
        {
            _inRefresh = true;
            try
            {
                foreach (var item in ConnectedDevices)
                {
                    item.CanSelect = this.AcceptDevice(item.Device);
                    // Uses reference equality; if that item is already selected, the setter
                    // returns early, so repeated refreshes do not reconnect it.
                    if (DefaultDevice != null && DefaultDevice == item.Device)
                    {
                        this.SelectedDevice = item;
                    }
                }
            }
            finally
            {
                _inRefresh = false;
            }
        }

        /// <summary>
        /// Returns true when no filter was supplied, otherwise whatever the filter returns.
        /// </summary>
        bool AcceptDevice(IDevice device)
        {
            if (_acceptDeviceFunc == null)
            {
                return true;
            }

            return _acceptDeviceFunc(device);
        }

        /// <summary>
        /// USB support decides whether a device is listed: a supported device is added once, and an
        /// unsupported one is removed along with the selection.
        /// </summary>
        void HandleDeviceUpdate(IDevice device)
        {
            if (device.TransportSupported(TransportType.USB))
            {
                // A device that is already listed is left alone, so repeated DefaultTransport
                // changes neither duplicate it nor re-select it.
                if (!ConnectedDevices.Any(item => item.Device == device))
                {
                    var item = new DeviceSelectionItemViewModel(device)
                    {
                        CanSelect = this.AcceptDevice(device)
                    };
                    ConnectedDevices.Add(item);

                    // Matching by PIN covers a device that comes back as a new instance: if
                    // DefaultDevice is instance A with PIN p and instance B with PIN p arrives,
                    // DefaultDevice becomes B, OnDefaultDeviceUpdated(B) is raised, and B's item
                    // is selected.
                    if (DefaultDevice != null
                        && (DefaultDevice == device || DefaultDevice.PIN == device.PIN))
                    {
                        if (DefaultDevice != device)
                        {
                            DefaultDevice = device;
                            if (OnDefaultDeviceUpdated != null)
                            {
                                OnDefaultDeviceUpdated(device);
                            }
                        }
                        this.SelectedDevice = item;
                    }
                }
            }
            else
            {
                var item = ConnectedDevices.FirstOrDefault(
                               i => i.Device == device);
                if (item != null && item.Device == device)
                {
                    ConnectedDevices.Remove(item);
                    if (SelectedDevice != null && SelectedDevice.Device == device)
                    {
                        SelectedDevice = null;
                    }
                }
            }
        }

        /// <summary>
        /// The handler is hooked even for a device without USB support, so a later DefaultTransport
        /// change can still bring it into the list.
        /// </summary>
        void DeviceConnectedEventHandler(IDevice device)
        {
            if (device.Inoperative || !device.IsAttached)
            {
                return;
            }

            _subscribedDevices.Add(device);
            device.PropertyChanged +=
                OnDevicePropertyChanged;

            HandleDeviceUpdate(device);
        }

        /// <summary>
        /// Unhooks the handler and drops the device from the list; a selection on this device is
        /// cleared, which also resets the state to NotSelected.
        /// </summary>
        void DeviceDisconnectedEventHandler(IDevice device)
        {
            device.PropertyChanged -=
                OnDevicePropertyChanged;
            _subscribedDevices.Remove(device);

            var item = ConnectedDevices.FirstOrDefault(i => i.Device == device);
            if (item != null && item.Device == device)
            {
                ConnectedDevices.Remove(item);
                if (SelectedDevice != null && SelectedDevice.Device == device)
                {
                    SelectedDevice = null;
                }
            }
        }

        /// <summary>
        /// Only DefaultTransport changes are acted on, because that is what HandleDeviceUpdate
        /// re-evaluates.
        /// </summary>
        void OnDevicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "DefaultTransport")
            {
                return;
            }

            // Delay device updates since event listeners in this class depends on it.
            // By delaying the update we synchronize the setting of common device common collection
            // before this device gets updated here.
            // This delay should be quick and shouldn't be noticeable in the UI.
            Dispatcher.BeginInvoke(
                new Action(() => HandleDeviceUpdate(sender as IDevice))
            );
        }

        /// <summary>
        /// Holds at most one item per device, with reference equality, and is created in the
        /// constructor before any device is handled.
        /// </summary>
        public ObservableCollection<DeviceSelectionItemViewModel> ConnectedDevices
        {
            get;
            private set;
        }

        /// <summary>
        /// Runs on the UI thread and checks in order: the policy block, then an exception, then a
        /// device that is not connected, then warnings, and otherwise approval.
        /// ConnectionInProgress is cleared at the end, before any queued dialog runs, so the
        /// SelectedDevice = null inside those dialogs is accepted by the setter.
        /// </summary>
        void HandleConnectionUICompletion(
            IDevice device,
            DeviceConnectionException dce,
            DeviceSelectionWarning warnings)
        { 
            if (device.IsBackupRestoreDisallowed || device.IsComputerAccessDisallowed)
            {
                LogService.Logger.ErrorFormat(
                    "Failed to request connection for source device - Backup restore not allowed");
                SelectedDeviceState = SelectedDeviceStateEnum.BackupRestoreBlocked;

                // The dialog is queued and not shown inline; clearing the selection after it
                // closes also resets the state to NotSelected.
                Application.Current.Dispatcher.BeginInvoke(
                new Action(delegate()
                {
                    MessageDialogBox.ShowMessage(
                         CalneVio.Shell.Resources.Language.SwitchConnectErrorTitle,
                         CalneVio.Shell.Resources.Language.SwitchConnectErrorTitle,
                         this.ConnectionMessage,
                         MessageBoxImage.Error,
                         MessageBoxButton.OK);
                    SelectedDevice = null;
                }));
            }
            else if (dce != null)
            {
                LogService.Logger.ErrorFormat(
                    "Failed to request connection for source device. Error: {0}", dce.Message);
                if(dce.ErrorCode == DeviceConnectionErrorCode.PasswordRequired)
                {
                    SelectedDeviceState = SelectedDeviceStateEnum.PasswordRequired;                
                }
                else if (dce.ErrorCode == DeviceConnectionErrorCode.OobeRequired)
                {
                    SelectedDeviceState = SelectedDeviceStateEnum.OobeRequired;
                }
                else
                {
                    SelectedDeviceState = SelectedDeviceStateEnum.ConnectionError;
                }
                // A password request shows no dialog and keeps the selection; its message appears
                // inline through ShowStateDetail instead.
                if (dce.ErrorCode != DeviceConnectionErrorCode.PasswordRequired)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                    new Action(delegate()
                    {
                        MessageDialogBox.ShowMessage(
                             CalneVio.Shell.Resources.Language.SwitchConnectErrorTitle,
                             CalneVio.Shell.Resources.Language.SwitchConnectErrorTitle,
                             this.ConnectionMessage,
                             MessageBoxImage.Error,
                             MessageBoxButton.OK);
                        SelectedDevice = null;
                    }));
                }
            }
            else if (!device.IsConnected)
            {
                LogService.Logger.ErrorFormat(
                    "Failed to request connection for source device");
                SelectedDeviceState = SelectedDeviceStateEnum.ConnectionError;
            }
            else if (warnings != null)
            {
                Application.Current.Dispatcher.BeginInvoke(
                new Action(delegate()
                {
                    object result = MessageDialogBox.ShowMessage(warnings.Title,
                                                                 warnings.Title,
                                                                 warnings.Message,
                                                                 warnings.CanContinue
                                                                 ? MessageBoxImage.Warning
                                                                 : MessageBoxImage.Error,
                                                                 warnings.CanContinue
                                                                     ? new DialogButton[]
                                                                       {
                                                                           new DialogButton(
                                                                               CalneVio.Shell.Resources.Language.Continue,
                                                                               MessageBoxResult.OK,
                                                                               MessageBoxResult.OK.ToString()),
                                                                           new DialogButton(
                                                                               CalneVio.Common.Resources.Language.Cancel,
                                                                               MessageBoxResult.Cancel, true, true,
                                                                               MessageBoxResult.Cancel.ToString())
                                                                       }
                                                                     : new DialogButton[]
                                                                       {
                                                                           new DialogButton(
                                                                               CalneVio.Common.Resources.Language.Ok,
                                                                               MessageBoxResult.OK, true, true,
                                                                               MessageBoxResult.OK.ToString())
                                                                       });
                    if (warnings.CanContinue && (MessageBoxResult)result == MessageBoxResult.OK)
                    {
                        // The device may still end up BackupRestoreBlocked there instead of
                        // approved.
                        CompleteDeviceConnection(device);
                    }
                    else
                    {
                        SelectedDevice = null;
                    }
                }));
            }
            else
            {
                CompleteDeviceConnection(device);
            }

            ConnectionInProgress = false;
        }

        /// <summary>
        /// The callback passed to RequestConnection. DeviceInfo is captured before branching, and
        /// both branches end by queueing HandleConnectionUICompletion on this instance's
        /// dispatcher; ConnectionInProgress stays true until it runs.
        /// </summary>
        void HandleConnection(
            IDevice device,
            DeviceConnectionException dce)
        {
            this.DeviceInfo = DeviceSwitchWizardUtil.GetDeviceInfo(device);

            if (dce == null && this.ExtraConnectionWork != null)
            {
                // Do extra connection work in a threadpool thread and
                // post the data (warnings) to a UI thread.
                System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                {
                    DeviceSelectionWarning warnings = null;
                    // Checked again inside the work item because the handler can be cleared after
                    // queueing; in that case warnings stays null.
                    if (this.ExtraConnectionWork != null && dce == null)
                    {
                        warnings = this.ExtraConnectionWork(device);
                    }

                    this.Dispatcher.BeginInvoke(
                        new Action(delegate()
                        {
                            HandleConnectionUICompletion(device, dce, warnings);
                        }));
                });
            }
            else
            {
                this.Dispatcher.BeginInvoke(
                    new Action(delegate()
                    {
                        HandleConnectionUICompletion(device, dce, null);
                    }));
            }
        }

        #endregion

        #region Device selection stuff

        /// <summary>
        /// Assigning the current value does nothing. Otherwise the order is: clear the approval
        /// (raising OnDeviceChanged(null)), store the value, reset DeviceInfo, notify, and then
        /// raise OnDeviceSelected.
        /// </summary>
        public DeviceSelectionItemViewModel SelectedDevice 
        {
            get 
            {
                return _selectedDevice;
            }
            set 
            {
                if (_selectedDevice == value)
                {
                    return;
                }

                // Raising the notification without storing the value makes bound controls read
                // back the old selection.
                if (ConnectionInProgress)
                {
                    // Do not allow changing selected device while connection is in progress
                    // since this leads to corruption of selectd device data.
                    OnPropertyChanged("SelectedDevice");
                    return;
                }

                // Remove the approved device since we are attempting to change it.
                ApprovedSelectedDevice = null;
                _selectedDevice = value;

                DeviceInfo = null;

                OnPropertyChanged("SelectedDevice");

                if (value == null)
                {
                    SelectedDeviceState = SelectedDeviceStateEnum.NotSelected;
                }

                if (OnDeviceSelected != null)
                {
                    OnDeviceSelected(_selectedDevice != null ? _selectedDevice.Device : null);
                }

                // A device that is already connected, with no extra work, is approved
                // synchronously; every other case moves to Connecting and waits for the
                // HandleConnection callback.
                if (value != null && this.IsActive)
                {
                    var device = _selectedDevice.Device;
                    if (device.IsConnected && this.ExtraConnectionWork == null)
                    {
                        CompleteDeviceConnection(device);
                    }
                    else
                    {
                        SelectedDeviceState = SelectedDeviceStateEnum.Connecting;
                        ConnectionInProgress = true;
                        device.RequestConnection(
                            false,
                            HandleConnection);
                    }
                }
            }
        }

        /// <summary>
        /// The device argument is used only for the policy check; the approval always takes the
        /// current SelectedDevice.
        /// </summary>
        private void CompleteDeviceConnection(IDevice device)
        {
            if (device.IsBackupRestoreDisallowed)
            {
                SelectedDeviceState = SelectedDeviceStateEnum.BackupRestoreBlocked;
            }
            else
            {
                SelectedDeviceState = SelectedDeviceStateEnum.Connected;
                ApprovedSelectedDevice = SelectedDevice;
            }
        }

        /// <summary>
        /// There is no equality check, so every assignment, even null over null, notifies and
        /// raises OnDeviceChanged unless a refresh is running.
        /// </summary>
        public DeviceSelectionItemViewModel ApprovedSelectedDevice
        {
            get
            {
                return _approvedSelectedDevice;
            }
            set
            {
                _approvedSelectedDevice = value;
                OnPropertyChanged("ApprovedSelectedDevice");

                IDevice device = this.ApprovedSelectedDevice != null ? this.ApprovedSelectedDevice.Device : null;

                if (!_inRefresh && this.OnDeviceChanged != null)
                {
                    OnDeviceChanged(device);
                }
            }
        }

        /// <summary>
        /// True exactly when no default device is set; it is updated by SetDefaultDevice.
        /// </summary>
        public bool IsDeviceSelectionRequired 
        {
            get 
            {
                return _isDeviceSelectionRequired;
            }

            internal set 
            {
                _isDeviceSelectionRequired = value;
                OnPropertyChanged("IsDeviceSelectionRequired");
            }
        }

        /// <summary>
        /// Does not select anything by itself; the default is selected later by
        /// RefreshConnectedDevices or when a matching device is listed.
        /// </summary>
        public void SetDefaultDevice(IDevice device)
        {
            DefaultDevice = device;
            IsDeviceSelectionRequired = (DefaultDevice == null);
        }

        /// <summary>
        /// Uses reference equality between DefaultDevice and the selected item's device, and also
        /// requires that device to be connected.
        /// </summary>
        public bool IsDefaultDeviceCriteriaSatisfied
        {
            get
            {
                return (DefaultDevice != null && SelectedDevice != null &&
                        DefaultDevice == SelectedDevice.Device &&
                        SelectedDevice.Device.IsConnected);
            }
        }

        #endregion
    }
}
