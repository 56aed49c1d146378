/*
 * Presents one device, or the desktop when the controller has no device, as a selectable tab. It
 * owns the category tabs, picks the footer icon and decides whether operation tabs are shown.
 * RefreshEverything is the hub: it reruns after selection, global splat toggles, a category's
 * splat change, controller property changes, device State changes and work-progress updates. The
 * IsSelected setter only asks the owning view model to select this tab; the stored flag changes
 * through SetSelected. The controller must be assigned before drag and drop is set up, because the
 * drop handler is built from the current device.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Notification;
using CalneVio.Common.Handlers;
using CalneVio.Services.Device;
using CalneVio.Shell.Model;
using CalneVio.AutoUpdate.Common;
using System.Windows.Input;
using System.Windows;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Common;
using CalneVio.Services;
using System.Diagnostics.CodeAnalysis;
using log4net;
using Torrora.Common.Filesystem;
using CalneVio.Common.Notifications;
using System.Windows.Controls;
using CalneVio.Common.Commands;

namespace CalneVio.Shell.ViewModel
{
    public class DeviceTabViewModel : ViewModelBase
    {
        private static readonly Uri _infoImage = new Uri("/JaltaDex;Component/Resources/footer_info_28x32.png", UriKind.Relative);
        private static readonly Uri _warningImage = new Uri("/JaltaDex;Component/Resources/footer_warning_28x32.png", UriKind.Relative);
        private static readonly Uri _lockIcon = new Uri("/JaltaDex;Component/Resources/footer_lock_28x32.png", UriKind.Relative);

        /// <summary>
        /// The icon methods return these shared static instances. IconSourceUri compares URIs by
        /// value, so choosing the same icon again raises no change notification.
        /// </summary>
        private static readonly Uri _genericDesktopIcon = new Uri("/JaltaDex;Component/Resources/footer_desktop_28x32.png", UriKind.Relative);
        private static readonly Uri _genericSmartphoneIcon = new Uri("/JaltaDex;Component/Resources/footer_device_28x32.png", UriKind.Relative);
        private static readonly Uri _wirelessSmartphoneIcon = new Uri("/JaltaDex;Component/Resources/footer_device~wifi_28x32.png", UriKind.Relative);
        private static readonly Uri _genericPlaybookIcon = new Uri("/JaltaDex;Component/Resources/footer_tablet_28x32.png", UriKind.Relative);
        private static readonly Uri _wirelessPlaybookIcon = new Uri("/JaltaDex;Component/Resources/footer_tablet~wifi_28x32.png", UriKind.Relative);
        private static readonly Uri _genericDeviceIcon = new Uri("/JaltaDex;Component/Resources/footer_device_28x32.png", UriKind.Relative);

        private static readonly Uri _splatIcon = new Uri("/JaltaDex;Component/Resources/footer_device~splat_28x32.png", UriKind.Relative);
        private static readonly Uri _splatDesktopIcon = new Uri("/JaltaDex;Component/Resources/footer_desktop~splat_28x32.png", UriKind.Relative);

        private static readonly Uri _footerBalanceWarningIcon = new Uri("/JaltaDex;Component/Resources/footer_balance~warning_28x32.png", UriKind.Relative);
        private static readonly Uri _footerBalanceIcon = new Uri("/JaltaDex;Component/Resources/footer_balance_28x32.png", UriKind.Relative);
        private static readonly Uri _footerBalanceWifiIcon = new Uri("/JaltaDex;Component/Resources/footer_balance~wifi_28x32.png", UriKind.Relative);

        /// <summary>
        /// Owning view model that receives the selection requests made through the IsSelected
        /// setter.
        /// </summary>
        private readonly CaltaNoViewModel _mbbvm;

        private bool _isSelected;

        private bool _isHover;

        private Uri _iconSourceUri;

        /// <summary>
        /// When true, a handheld device shows the splat icon whatever its category tabs report.
        /// </summary>
        private bool _globalSplatEnabled;

        /// <summary>
        /// Null when the controller has no device; the tab then shows the desktop image and the
        /// desktop icons.
        /// </summary>
        public IDevice Device
        {
            get { return ViewContentController.Device; }
        }

        /// <summary>
        /// With no device this returns the generic PC image. Tablets get the tablet image, and
        /// every other form factor gets the handheld image.
        /// </summary>
        public string DeviceImage
        {
            get
            {
                if (Device == null)
                {
                    return "/CalneVio.Common;Component/Resources/cs_pc_generic_162.png";
                }

                switch (Device.FormFactor)
                {
                    default:
                        return "/CalneVio.Common;Component/Resources/cs_bb_generic_162.png";
                    case DeviceFormFactor.Handheld:
                        return "/CalneVio.Common;Component/Resources/cs_bb_generic_162.png";
                    case DeviceFormFactor.Tablet:
                        return "/CalneVio.Common;Component/Resources/cs_pb_generic_162.png";
                }
            }
        }

        public string DeviceName
        {
            get { return ViewContentController.DeviceName; }
        }

        public DeviceViewContentController ViewContentController
        {
            get; private set;
        }

        public ObservableCollection<DeviceCategoryTabViewModel> CategoryTabs { get; private set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                // The value is not stored here: a differing value becomes a selection request to
                // the owning view model, and the field and its notifications change only in
                // SetSelected.
                _mbbvm.RequestTabSelection(this, false);
            }
        }

        public bool IsHover
        {
            get
            {
                return _isHover;
            }
            set
            {
                if (_isHover == value)
                {
                    return;
                }
                _isHover = value;
                OnPropertyChanged("IsHover");
            }
        }

        /// <summary>
        /// Written by RefreshEverything. A value-equal URI leaves the field alone and raises no
        /// notification.
        /// </summary>
        public Uri IconSourceUri
        {
            get
            {
                return _iconSourceUri;
            }
            set
            {
                if (_iconSourceUri == value)
                {
                    return;
                }

                _iconSourceUri = value;
                OnPropertyChanged("IconSourceUri");
            }
        }

        /// <summary>
        /// True only for the selected tab, with no blocked session, and either no device or a
        /// connected one; for example, a selected tab whose device is disconnected gives false. The
        /// property has no setter, so each input change must raise its notification explicitly, as
        /// RefreshEverything, SetSelected and OnDeviceViewContentControllerPropertyChanged do.
        /// </summary>
        public bool ShowOperationTabs
        {
            get
            {
                if(!IsSelected)
                {
                    return false;
                }

                if(ViewContentController.IsBlockedSessionActive)
                {
                    return false;
                }

                if(ViewContentController.Device != null && !ViewContentController.Device.IsConnected)
                {
                    return false;
                }
                return true;
            }
        }

        public bool GlobalSplatEnabled
        {
            get
            {
                return _globalSplatEnabled;
            }
            set
            {
                if (_globalSplatEnabled == value)
                {
                    return;
                }

                _globalSplatEnabled = value;
                OnPropertyChanged("GlobalSplatEnabled");
                // The flag feeds the handheld icon choice, so the icon is recomputed right after
                // the notification.
                RefreshEverything();
            }
        }

        /// <summary>
        /// Any of the three error states yields the warning image. Otherwise, any state other than
        /// NoAvailable yields the splat desktop icon, and only NoAvailable yields the plain desktop
        /// icon.
        /// </summary>
        private Uri DetermineDesktopIcon(bool isMouseOver)
        {
            var state = ViewContentController.DesktopAutoUpdate.DesktopUpdateState;
            switch(state)
            {
                case DesktopState.Error:
                case DesktopState.DownloadError:
                case DesktopState.InstallError:
                    return _warningImage;
            }

            if(state != DesktopState.NoAvailable)
            {
                return _splatDesktopIcon;
            }

            return _genericDesktopIcon;
        }

        /// <summary>
        /// Handheld checks run in priority order: a splat from any sub-tab or the global flag wins,
        /// then USB support, then Wi-Fi. Devices whose IsCorpLiableDevice is true get the balance
        /// variants, so a handheld supporting both USB and Wi-Fi gets a USB icon. Tablets ignore
        /// splats and use the wireless icon only when USB is unsupported but Wi-Fi is. Any other
        /// form factor gets the generic device icon.
        /// </summary>
        private Uri DetermineDeviceIcon(CalneVio.Services.Device.DeviceState deviceState, DeviceState deviceUIState, bool isMouseOver)
        {
            switch (Device.FormFactor)
            {
                default:
                    return _genericDeviceIcon;
                case DeviceFormFactor.Handheld:
                    {
                        // Only the direct sub-tabs of each category are queried, and each answer
                        // comes from its wrapped tab's ShowSplat.
                        var doesAnyCategoryHaveSplat = CategoryTabs.Any(x => x.SubTabs.Any(y => y.ShouldShowSplatRecursive()));
                        if (doesAnyCategoryHaveSplat || GlobalSplatEnabled)
                        {
                            return _splatIcon;
                        }

                        if (Device.TransportSupported(TransportType.USB))
                        {
                            if (Device.IsCorpLiableDevice)
                            {
                                return _footerBalanceIcon;
                            }
                            return _genericSmartphoneIcon;
                        }

                        if (Device.TransportSupported(TransportType.Wifi))
                        {
                            if (Device.IsCorpLiableDevice)
                            {
                                return _footerBalanceWifiIcon;
                            }

                            return _wirelessSmartphoneIcon;
                        }

                        return _genericSmartphoneIcon;
                    }
                case DeviceFormFactor.Tablet:
                    {
                        if (Device.TransportSupported(TransportType.USB))
                        {
                            return _genericPlaybookIcon;
                        }

                        if (Device.TransportSupported(TransportType.Wifi))
                        {
                            return _wirelessPlaybookIcon;
                        }
                        return _genericPlaybookIcon;
                    }
            }
        }

        /// <summary>
        /// Picks the icon from the device state, or the desktop icon when there is no device.
        /// ShowOperationTabs is always re-notified because any of its inputs may have changed by
        /// the time a refresh runs.
        /// </summary>
        public void RefreshEverything()
        {
           
            if (Device == null)
            {
                IconSourceUri = DetermineDesktopIcon(false);
            }
            else
            {
               
                var state = Device.State;
                var uiState = ViewContentController.CurrentDeviceState;
                IconSourceUri = DetermineDeviceIcon(state, uiState, false);
            }
            
            OnPropertyChanged("ShowOperationTabs");
        }

        /// <summary>
        /// InitializeDragAndDrop reads Device through ViewContentController, so the controller must
        /// be assigned before it is called. A null work-item view model means progress updates
        /// never refresh this tab.
        /// </summary>
        public DeviceTabViewModel(CaltaNoViewModel mbbvm, DeviceViewContentController vcc, DeviceWorkItemViewModel workNotifications)
        {
            _mbbvm = mbbvm;
            CategoryTabs = new ObservableCollection<DeviceCategoryTabViewModel>();

            ViewContentController = vcc;
            ViewContentController.PropertyChanged += OnViewControllerPropertyChanged;
            ViewContentController.DevicePropertyChanged += OnDevicePropertyChanged;

            InitializeDragAndDrop();


            if (workNotifications != null)
            {
                workNotifications.ProgressPercentageChanged += ProgressPercentageChanged;
            }
        }

        internal void AddTab(DeviceCategoryTabViewModel tab)
        {
            // Subscribing before the tab is added makes every later splat change in that category
            // recompute this tab's icon.
            tab.ShowSplatChanged += (s, e) => { RefreshEverything(); };
            CategoryTabs.Add(tab);
        }

        /// <summary>
        /// The path that actually stores selection; besides notifying IsSelected and
        /// ShowOperationTabs, it refreshes the icon.
        /// </summary>
        internal void SetSelected(bool v)
        {
            _isSelected = v;
            OnPropertyChanged("IsSelected");
            OnPropertyChanged("ShowOperationTabs");
            RefreshEverything();
        }
        /// <summary>
        /// Mirrors the controller's name change and recomputes the icon when the UI device state
        /// changes; other controller properties are ignored here.
        /// </summary>
        private void OnViewControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DeviceName")
            {
                OnPropertyChanged("DeviceName");
            }
            else if (e.PropertyName == "CurrentDeviceState")
            {
                RefreshEverything();
            }
           
        }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State")
            {
                // The refresh is queued on the application dispatcher with BeginInvoke instead of
                // running inline, so it executes later on the UI thread whichever thread raised
                // the change.
                Application.Current.Dispatcher.BeginInvoke(new Action(RefreshEverything));
            }
        }

        /// <summary>
        /// Raised for percentage changes on the device's current work item.
        /// </summary>
        private void ProgressPercentageChanged(object sender, EventArgs e)
        {
            RefreshEverything();
        }

        /// <summary>
        /// True between a drag start with an acceptable payload and the next drag stop.
        /// </summary>
        private bool _isValidDropTarget;
        public bool IsValidDropTarget
        {
            get
            {
                return _isValidDropTarget;
            }
            set
            {
                if (_isValidDropTarget == value)
                {
                    return;
                }
                _isValidDropTarget = value;
                OnPropertyChanged("IsValidDropTarget");
            }
        }

        public IDropTargetHandler DropTargetHandler { get; set; }

        /// <summary>
        /// A drop is valid only when the dragged object is IDeviceDropData and accepts this tab's
        /// Device; any other payload, including null, gives false.
        /// </summary>
        private void OnDragStarted(object obj)
        {
            var data = obj as IDeviceDropData;
            IsValidDropTarget = data != null && data.CanDropExecute(Device);
        }

        /// <summary>
        /// Every drag stop clears the flag, whether or not a drop took place.
        /// </summary>
        private void OnDragStopped(object obj)
        {
            IsValidDropTarget = false;
        }

        private void InitializeDragAndDrop()
        {
            // The handler captures the Device present at construction. Registering the two
            // commands lets drag start and drag stop update IsValidDropTarget.
            DropTargetHandler = new DeviceDropTargetHandler(Device);
            DeviceDragStartCommand.RegisterCommand(new CommandBase(OnDragStarted));
            DeviceDragStopCommand.RegisterCommand(new CommandBase(OnDragStopped));

        }

        /// <summary>
        /// Only IsBlockedSessionActive matters here, because it is an input of ShowOperationTabs;
        /// the icon is not recomputed.
        /// </summary>
        internal void OnDeviceViewContentControllerPropertyChanged(string propertyName)
        {
            if (propertyName == "IsBlockedSessionActive")
            {
                OnPropertyChanged("ShowOperationTabs");
            }
        }
    }
}
