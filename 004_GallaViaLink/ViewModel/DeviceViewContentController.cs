/*
 * Builds and drives the view model behind one station tab, which is either a connected device or,
 * when no device is supplied, the desktop computer. The constructor performs device- or
 * desktop-specific setup, creates the tab model and three category tabs, adds the settings,
 * overview and remote-access operation tabs that were created, and only then marks itself fully
 * constructed so that UI refreshes start. The content area is chosen on demand from a dictionary
 * of view models keyed by view type. A blocked view, installed through a single control session,
 * takes priority over the disconnected view and the normal application content. Device property
 * changes, Prism device events and configuration events all funnel into property notifications and
 * RefreshUI on the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Torrora.Common.Utilities;
using CalneVio;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Services;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.DeviceManager;
using ApplicationCommands = CalneVio.Common.Commands.ApplicationCommands;
using CalneVio.Shell.Interfaces;
using CalneVio.Shell.Model;
using CalneVio.Shell.Resources;
using CalneVio.Shell.Views;

// ReSharper disable PossibleNullReferenceException

namespace CalneVio.Shell.ViewModel 
{
    /// <summary>
    /// Defines the main station content.
    /// </summary>
    public class DeviceViewContentController : ViewModelBase, IDeviceViewModel
    {
        #region Properties

        #region Events

        /// <summary>
        /// Re-raised at the end of OnDevicePropertyChanged, after this controller has handled the
        /// change, on the dispatcher thread.
        /// </summary>
        public event PropertyChangedEventHandler DevicePropertyChanged;

        #endregion

        /// <summary>
        /// Gets or sets the action view.
        /// </summary>
        /// <value>The action view.</value>
        public object ActionView { get; private set; }

        /// <summary>
        /// Gets or sets the dialog collection.
        /// </summary>
        public ObservableCollection<DesktopEmbeddedViewModelBase> DialogCollection { get; set; }

        /// <summary>
        /// Gets the tab model.
        /// </summary>
        /// <value>The tab model.</value>
        public DeviceTabViewModel TabModel { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this view represents the desktop rather than a device.
        /// </summary>
        /// <value><c>true</c> if desktop; otherwise, <c>false</c>.</value>
        public bool IsDesktop
        {
            // The controller has no device exactly when it was constructed for the desktop tab.
            get { return _device == null; }
        }

        /// <summary>
        /// Only assigned by InitializeForDesktop; stays null for a device tab.
        /// </summary>
        public DesktopAutoUpdate DesktopAutoUpdate { get; private set; }

        /// <summary>
        /// Gets or sets the name of the station.
        /// </summary>
        /// <value>The name of the station.</value>
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        /// <summary>
        /// A device uses its friendly name; the desktop uses the configured DesktopName, falling
        /// back to an empty string when that is null. Called from the constructor, on configuration
        /// Set events and on FriendlyName changes.
        /// </summary>
        private void RefreshDeviceName()
        {
            if (Device != null)
            {
                DeviceName = Device.FriendlyName;
            }
            else
            {
                var desktopSettings = _appViewModel.ApplicationOptions;
                // ReSharper disable once AssignNullToNotNullAttribute
                Validate.AssertNotNull(desktopSettings);
                DeviceName = desktopSettings.DesktopName ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the state of the current device.
        /// </summary>
        /// <value>The state of the current device.</value>
        public DeviceState CurrentDeviceState
        {
            // The Connecting flag is not stored independently: each read recomputes it from the
            // live device state, setting it while the device reports Connecting and clearing it
            // otherwise. The desktop therefore never reports Connecting.
            get
            {
                if ((_device != null) && (_device.State == CalneVio.Services.Device.DeviceState.Connecting))
                {
                    _currentDeviceState |= DeviceState.Connecting;
                }
                else
                {
                    _currentDeviceState &= ~DeviceState.Connecting;
                }

                return _currentDeviceState;
            }

            // The setter first runs in the constructor before TabModel and WorkViewModel exist,
            // hence the null checks; afterwards every assignment refreshes both before notifying.
            set
            {
                _currentDeviceState = value;
                if (TabModel != null)
                    TabModel.RefreshEverything();
                if (WorkViewModel != null)
                    WorkViewModel.RefreshEverything();
                OnPropertyChanged("CurrentDeviceState");
            }
        }

        public bool DeviceDisconnected
        {
            // True only for a device that is neither attached, connected nor online; the desktop
            // is never considered disconnected. For example, a device with IsAttached false,
            // IsConnected false and IsOnline true yields false.
            get
            {
                //If it's the desktop, it's never disconnected
                if (Device == null)
                {
                    return false;
                }

                //Device is attached
                if (Device.IsAttached)
                {
                    return false;
                }

                //Device is still connected
                if (Device.IsConnected)
                {
                    return false;
                }

                //Device is online but not attached
                if (Device.IsOnline)
                {
                    return false;
                }

                //We can assume it's disconnected
                return true;
            }
        }

        /// <summary>
        /// An active session does not imply a blocked view; a session may exist before or without
        /// calling BlockView.
        /// </summary>
        public bool IsBlockedSessionActive {
            get { return _blockedViewSession!=null; }
        }

        /// <summary>
        /// Returns the BlockedView entry only while a session is active; with a session but no
        /// entry, TryGetValue leaves the result null.
        /// </summary>
        public ApplicationWireframeContentViewModel BlockedView
        {
            get
            {
                if (_blockedViewSession != null)
                {
                    ApplicationWireframeContentViewModel blockedViewModel;
                    _deviceViews.TryGetValue(DeviceViewType.BlockedView, out blockedViewModel);
                    return blockedViewModel;
                }

                return null;
            }
        }

        public ApplicationWireframeContentViewModel ContentView
        {
            // Resolution order: an active blocked view wins, then a JtagLoader device shows
            // nothing, then the application content for the desktop or a connected device,
            // otherwise the disconnected view.
            get
            {
                ApplicationWireframeContentViewModel blockedViewModel = this.BlockedView;
                if (blockedViewModel != null)
                    return blockedViewModel;

                //Special case so we don't have to have a device not connected screen when the device is detached
                if (Device != null && Device.OsType == DeviceOsType.JtagLoader)
                {
                    return null;
                }

                // For example, a detached device with IsConnected false selects
                // DisconnectedDeviceView, which only InitializeForDevice adds; the desktop always
                // selects ApplicationContentView.
                var key = Device == null || Device.IsConnected ? DeviceViewType.ApplicationContentView : DeviceViewType.DisconnectedDeviceView;
                ApplicationWireframeContentViewModel contentViewModel;
                if (!_deviceViews.TryGetValue(key, out contentViewModel))
                {
                    LogService.Logger.ErrorFormat("Failed to find view '{0}' for device '{1}' (key not found)", key, (_device == null) ? "desktop" : _device.ToString());
                }

                return contentViewModel;
            }

        }

        public DeviceSettingsViewModel DeviceSettings
        {
            get { return _deviceSettingsViewModel; }
        }

        public DesktopSettingsViewModel DesktopSettings
        {
            get { return _desktopSettingsViewModel; }
        }

        public IWorkScheduler DeviceWorkScheduler { get; private set; }

        public DeviceWorkItemViewModel WorkViewModel { get; private set; }

        public ICommand ChevronButtonCommand { get; set; }

        public ICommand ForgetDeviceCommand { get; set; }

        /// <summary>
        /// The chevron command makes this controller the selected device view model of the
        /// application view model resolved from the container.
        /// </summary>
        private void InitializeCommands()
        {
            ChevronButtonCommand = new CommandBase(p => {
                                                               CaltaNoViewModel vm = UnityContainerExtensions.Resolve<CaltaNoViewModel>(App.Resolver);
                                                               vm.SelectedDeviceViewModel = this;
                                                           });
        }
        #endregion

        /// <summary>
        /// One category tab per OperationTabCategory, filled by AddDeviceCategoryTab;
        /// AddDeviceOperationTab requires the category to be present here.
        /// </summary>
        private readonly Dictionary<OperationTabCategory, DeviceCategoryTabViewModel> m_categoryTabs =
            new Dictionary<OperationTabCategory, DeviceCategoryTabViewModel>();

        private enum DeviceViewType
        {
            ApplicationContentView,
            DisconnectedDeviceView,
            BlockedView
        }

        /// <summary>
        /// Candidate content views by type; the BlockedView entry exists only between BlockView and
        /// UnblockView.
        /// </summary>
        private readonly Dictionary<DeviceViewType, ApplicationWireframeContentViewModel> _deviceViews;
        private RegionManager _disconnectedRegionManager;
        private DeviceSettingsViewModel _deviceSettingsViewModel;
        private DesktopSettingsViewModel _desktopSettingsViewModel;
        private DesktopRemoteFileAccessViewModel _desktopRemoteFileAccessSettingViewModel;
        private DesktopOverviewDetailsViewModel _desktopOverviewDetailsViewModel;

        #region Fields

        /// <summary>
        /// Null for the desktop tab; IsDesktop and many branches below depend on this.
        /// </summary>
        private readonly IDevice _device;
        private DeviceConnectionController _deviceConnectionController;
        private readonly DefaultDeviceOperationTab _desktopOverviewDetails;
        private readonly DefaultDeviceOperationTab _deviceSettingsTab;
        private readonly DefaultDeviceOperationTab _desktopRemoteFileAccessTab;
        private readonly CaltaNoViewModel _appViewModel;
        /// <summary>
        /// Set as the last constructor step; RefreshUI does nothing until then, so events arriving
        /// during construction cause no UI refresh.
        /// </summary>
        private readonly bool _fullyConstructed;
        private string _deviceName;
        private DeviceState _currentDeviceState;
        /// <summary>
        /// Holds the single outstanding control session; non-null means another session request is
        /// refused.
        /// </summary>
        private IDeviceViewControlSession _blockedViewSession;
        /// <summary>
        /// Serializes the check-and-create of the control session in GetDeviceViewWireFrameControl.
        /// </summary>
        private readonly object _contentControlLocker;
        private DeviceOperationTabViewModel _currentOperationTab;

        #endregion

        #region Constructors

        /// <summary>
        /// Order matters: device or desktop setup creates the settings view models that decide
        /// which operation tabs are added, TabModel must exist before category tabs, and category
        /// tabs must exist before operation tabs are added to them.
        /// </summary>
        public DeviceViewContentController(CaltaNoViewModel mbbvm, IDevice device, IDeviceConnectionManager connectionManager, int deviceOrdinal )
        {
            _device = device;
            _appViewModel = mbbvm;

            DialogCollection = new ObservableCollection<DesktopEmbeddedViewModelBase>();
            _deviceViews = new Dictionary<DeviceViewType, ApplicationWireframeContentViewModel>();

            if (_device != null)
            {
                _device.PropertyChanged += OnDevicePropertyChanged;
            }

            _contentControlLocker = new object();
            _blockedViewSession = null;

            // Runs before TabModel and WorkViewModel exist, so the setter only stores the value
            // and raises the notification.
            CurrentDeviceState = DeviceState.Normal;
            InitializeCommands();
            if (device != null)
                InitializeForDevice(connectionManager, deviceOrdinal);
            else   //Computer tab
                InitializeForDesktop(mbbvm.ApplicationOptions);

            // WorkViewModel is still null here for the desktop, since only InitializeForDevice
            // creates it.
            TabModel = new DeviceTabViewModel(mbbvm, this, WorkViewModel);

            // Registers the three categories every later AddDeviceOperationTab call looks up; the
            // first has an empty title.
            AddDeviceCategoryTab(OperationTabCategory.DeviceOperationTabsAboveHomeTab, "");
            AddDeviceCategoryTab(OperationTabCategory.DeviceActionTabs, Language.TabCategoryTasks);
            AddDeviceCategoryTab(OperationTabCategory.ItemTabs, Language.TabCategoryLibrary);

            if (_deviceSettingsViewModel != null)
            {
                // Created only for a device, since only InitializeForDevice creates the device
                // settings view model; OrderIndex -10000 sorts it ahead of tabs with larger
                // indexes.
                _deviceSettingsTab = new DefaultDeviceOperationTab(_deviceSettingsViewModel)
                {
                    Header = Language.DeviceSettingsTabTitle,
                    AutomationID = "DeviceSettingsTab",
                    IconImageSource = new BitmapImage(new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/Home.png")),
                    OrderIndex = -10000
                };

                AddDeviceOperationTab(_deviceSettingsTab, OperationTabCategory.DeviceOperationTabsAboveHomeTab);
            }

            if (_desktopOverviewDetailsViewModel != null)
            {
                // Desktop only; OrderIndex -100000 sorts it before the device settings tab value
                // of -10000 within the same category.
                _desktopOverviewDetails = new DefaultDeviceOperationTab(_desktopOverviewDetailsViewModel)
                {
                    Header = Language.DeviceSettingsTabTitle,
                    AutomationID = "DesktopOverviewDetails",
                    IconImageSource = new BitmapImage(new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/Home.png")),
                    OrderIndex = -100000
                };

                AddDeviceOperationTab(_desktopOverviewDetails, OperationTabCategory.DeviceOperationTabsAboveHomeTab);
            }

           
            if(_desktopRemoteFileAccessSettingViewModel != null)
            {
                // Desktop only, and placed in the task category rather than the one above the home
                // tab.
                _desktopRemoteFileAccessTab = new DefaultDeviceOperationTab(_desktopRemoteFileAccessSettingViewModel)
                {
                    Header = Language.SettingsRemoteAccess,
                    AutomationID = "SettingsRemoteAccessTab",
                    IconImageSource = new BitmapImage(new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/remote-access-bg.png")),
                    OrderIndex = -10000
                };

                AddDeviceOperationTab(_desktopRemoteFileAccessTab, OperationTabCategory.DeviceActionTabs);
            }

            // Runs after setup so the desktop name can be read from the application options.
            RefreshDeviceName();

            // Registers the initial application content, which RequestMainContentChange may later
            // replace.
            ApplicationLayoutViewModel applicationContentView = new ApplicationLayoutViewModel();
            _deviceViews.Add(DeviceViewType.ApplicationContentView, applicationContentView);

            // Any configuration Set action re-reads the name, so a changed desktop name reaches
            // the tab header.
            var resolver = global::Unity.UnityContainerExtensions.Resolve<IEventAggregator>(App.Resolver);
            var ce = resolver.GetEvent<Common.Events.ConfigurationEvent>();
            ce.Subscribe(
                arg =>
                {
                    if (arg.Action == ConfigurationAction.Set)
                        RefreshDeviceName();
                });

            // show settings page first.
            if(_deviceSettingsTab != null)
                RequestOperationTabSelection(_deviceSettingsTab);
            else if(_desktopOverviewDetails != null)
                RequestOperationTabSelection(_desktopOverviewDetails);

            // From here on RefreshUI is active; the tab selection just above ran while it was
            // still inactive.
            _fullyConstructed = true;

            // First real refresh, publishing ContentView and refreshing the tab model now that
            // everything exists.
            RefreshUI();
        }

        #region Overrides

        /// <summary>
        /// Forwards every notification to the tab model first, when it exists, so it can react
        /// before bindings on this object update.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            TabModel?.OnDeviceViewContentControllerPropertyChanged(propertyName);
            base.OnPropertyChanged(propertyName);
        }

        #endregion

        #endregion



        /// <summary>
        /// Empty or whitespace-only values become "n/a" in the diagnostic text.
        /// </summary>
        private static string GetDeviceInfoText(string deviceInfo)
        {
            if (!string.IsNullOrWhiteSpace(deviceInfo))
            {
                return deviceInfo;
            }
            else
            {
                return "n/a";
            }
        }
        /// <summary>
        /// Device logs are gathered only when a device is connected and supports USB transport.
        /// </summary>
        private bool IsDeviceUsbConnected
        {
            get { return Device != null && Device.IsConnected && Device.TransportSupported(TransportType.USB); }
        }
        /// <summary>
        /// Returns the formatted device details and starts log creation through the settings
        /// command; returns an empty string without side effects when no USB-connected device is
        /// present. Pair with WaitForDeviceLogs, which uses the same guard.
        /// </summary>
        public string CreateDeviceLogs()
        {
            string deviceLogsInfo = string.Empty;
            if (IsDeviceUsbConnected)
            {
                deviceLogsInfo = string.Format(CultureInfo.CurrentCulture, Language.DiagnosticReporterDeviceInfo,
                     GetDeviceInfoText(Device.ModelName), GetDeviceInfoText(Device.sPIN), GetDeviceInfoText(Device.HardwareID.ToString()), GetDeviceInfoText(Device.PlatformVersion));

                _deviceSettingsViewModel.CreatLogCommand.Execute(null);
            }

            return deviceLogsInfo;
        }

        /// <summary>
        /// Defers to the settings view model to wait for the logs started by CreateDeviceLogs; does
        /// nothing when no USB-connected device is present.
        /// </summary>
        public void WaitForDeviceLogs()
        {
            if (IsDeviceUsbConnected)
            {
                _deviceSettingsViewModel.WaitForLogs();
            }
        }

        /// <summary>
        /// Each call schedules a fresh one-shot status refresh on the device's work scheduler.
        /// </summary>
        public void RefreshDeviceStatus()
        {
            if (Device == null)
            {
                // We don't actually support this for the desktop yet so just exit...
                return;
            }

            var refresher = new DeviceStatusRefresher(this.Device);
            refresher.RefreshDeviceStatus();
        }

        /// <summary>
        /// Device setup: work scheduler, work item view model, connection controller, settings view
        /// and disconnected view, plus subscriptions to device-wide events.
        /// </summary>
        private void InitializeForDevice(IDeviceConnectionManager connectionManager, int deviceOrdinal)
        {

            var resolver = global::Unity.UnityContainerExtensions.Resolve<IEventAggregator>(App.Resolver);

            DeviceWorkScheduler = _device.WorkScheduler;
            WorkViewModel = new DeviceWorkItemViewModel(this);
            _deviceConnectionController = new DeviceConnectionController(this, connectionManager);
            _deviceSettingsViewModel = new DeviceSettingsViewModel(_device, deviceOrdinal);

            // Initialize device command...
            ForgetDeviceCommand = new CommandBase(p => {
                                                               // Selects this device before executing the forget
                                                               // command with its device.
                                                               CaltaNoViewModel vm = UnityContainerExtensions.Resolve<CaltaNoViewModel>(App.Resolver);
                                                               vm.SelectedDeviceViewModel = this;
                                                               ApplicationCommands.ApplicationForgetDevice.Execute(_device);
                                                           });

            // Device events...
            resolver.GetEvent<DeviceAttributesChangedEvent>().Subscribe(DeviceAttributesChangedEventHandler, ThreadOption.UIThread);
            // Both subscriptions receive events for every device and are delivered on the UI
            // thread; the handlers filter by device equality.
            resolver.GetEvent<DeviceDisconnectedEvent>().Subscribe(DeviceDisconnectedEventHandler, ThreadOption.UIThread);

            // fire the event at the start. this is to make sure that the connection manager
            // has the correct condition if the device is not connected.
            OnPropertyChanged("DeviceDisconnected");

            // The settings view gets its own region manager so regions inside it resolve
            // separately from the shell.
            var deviceSettingsWindow = new DeviceSettingsView();
            deviceSettingsWindow.DataContext = _deviceSettingsViewModel;
            _deviceSettingsViewModel.ViewSource = deviceSettingsWindow;
            SettingsRegionManager = new RegionManager();
            RegionManager.SetRegionManager(deviceSettingsWindow, SettingsRegionManager);

            // Reloading a bricked device asks the connection controller to retry the connection.
            ForceReloadDevice = new CommandBase(p => RequestBrickedDeviceReconnection());
            var disconnectedDeviceView = new DeviceDisconnectedView();
            // The disconnected view model receives a wrapper that reads ForceReloadDevice at call
            // time, so reassigning that public property later changes its behaviour; CanExecute is
            // false while it is null.
            var disconVm = new DisconnectedDeviceViewModel(_device,
            new CommandBase(p =>
                                    {
                                        if (ForceReloadDevice != null)
                                            ForceReloadDevice.Execute(p);
                                    },
                            p => ForceReloadDevice != null && ForceReloadDevice.CanExecute(p)));

            disconnectedDeviceView.DataContext = disconVm;
            disconVm.ViewSource = disconnectedDeviceView;
            // Wrapped so the disconnected screen is shown through the same content type used for
            // blocked views.
            AddDeviceView(DeviceViewType.DisconnectedDeviceView, new BlockedStateCommonViewModel(_device, disconVm));
            _disconnectedRegionManager = new RegionManager();
            RegionManager.SetRegionManager(disconnectedDeviceView, _disconnectedRegionManager);
        }

        /// <summary>
        /// Desktop setup: a desktop work scheduler, auto update tracking and the settings, overview
        /// and remote-access view models with their views.
        /// </summary>
        private void InitializeForDesktop(ApplicationOptions applicationOptions)
        {
            DeviceWorkScheduler = new DesktopWorkScheduler(LogService.Logger);
            DesktopAutoUpdate = new DesktopAutoUpdate();
            // The handler refers to TabModel, which is assigned later in the constructor; it only
            // dereferences it when the event fires.
            DesktopAutoUpdate.PropertyChanged += (s, e)=> 
                {
                    TabModel.RefreshEverything();
                };

            var applicationContent = new ApplicationLayoutViewModel();
            _desktopSettingsViewModel = new DesktopSettingsViewModel(this, applicationOptions);

            var deviceSettingsWindow = new DesktopSettingsView();
            deviceSettingsWindow.DataContext = _desktopSettingsViewModel;
            _desktopSettingsViewModel.ViewSource = deviceSettingsWindow;
			SettingsRegionManager = new RegionManager();
            RegionManager.SetRegionManager(deviceSettingsWindow, SettingsRegionManager);

            // The desktop has no disconnected view, so DisconnectedRegionManager returns null for
            // it.
            _disconnectedRegionManager = null;

            applicationContent.SetApplicationContent(_desktopSettingsViewModel);

            // add tab in PC for Over View [Device Information]
            _desktopOverviewDetailsViewModel = new DesktopOverviewDetailsViewModel(this, applicationOptions);

            var desktopOverviewDetailsWindow = new DesktopOverviewDetailsView();
            desktopOverviewDetailsWindow.DataContext = _desktopOverviewDetailsViewModel;
            _desktopOverviewDetailsViewModel.ViewSource = desktopOverviewDetailsWindow;

            _desktopRemoteFileAccessSettingViewModel = new DesktopRemoteFileAccessViewModel(this);
            var desktopRemoteFileAccessView = new RemoteFileAccessView();
            desktopRemoteFileAccessView.DataContext = _desktopRemoteFileAccessSettingViewModel;
            _desktopRemoteFileAccessSettingViewModel.ViewSource = desktopRemoteFileAccessView;
        }


        public CommandBase ForceReloadDevice { get; set; }

        /// <summary>
        /// Ignores disconnects of other devices. Cancels queued work, then publishes
        /// DeviceDisconnected either at once or, if the queue is still busy, once it goes idle.
        /// </summary>
        private void DeviceDisconnectedEventHandler(IDevice device)
        {
            if (!device.Equals(_device))
            {
                return;
            }

            DeviceWorkScheduler.CancelAllWorkItems();

            // A busy queue has work still running; the notification waits for the idle event so it
            // follows that work.
            if (DeviceWorkScheduler.IsWorkQueueBusy)
            {
                // wait for the idle event on the queue..
                DeviceWorkScheduler.WorkQueueIdleEvent += DisconnectedDeviceWorkItemHandler;
            }
            else
            {
                this.DisconnectedDeviceWorkItem();
            }

            if(_fullyConstructed)
                RefreshUI();
        }

        /// <summary>
        /// Unsubscribes first so the handler fires once per disconnect, then queues the
        /// notification on the dispatcher.
        /// </summary>
        private void DisconnectedDeviceWorkItemHandler(object sender, EventArgs e)
        {
            DeviceWorkScheduler.WorkQueueIdleEvent -= DisconnectedDeviceWorkItemHandler;
            Dispatcher.BeginInvoke(new Action(DisconnectedDeviceWorkItem));
        }

        private void DisconnectedDeviceWorkItem()
        {

            OnPropertyChanged("DeviceDisconnected");
        }

        /// <summary>
        /// Handles device PropertyChanged, which may arrive on any thread; calls from other threads
        /// are re-posted asynchronously to the dispatcher and handled there.
        /// </summary>
        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Thread.CurrentThread != Dispatcher.Thread)
            {
                Dispatcher.BeginInvoke(new Action(() => OnDevicePropertyChanged(sender, e)));
                return;
            }

            // Only FriendlyName affects the displayed name.
            if (e.PropertyName == "FriendlyName")
            {
                RefreshDeviceName();
            }

            if (e.PropertyName == "IsOnline" || e.PropertyName == "IsConnected" || e.PropertyName == "IsAttached")
            {
                // make sure the datanotification for DeviceDisconnected is called after the property is set..
                OnPropertyChanged("DeviceDisconnected");

                //If the device has gone into the disconnected view, then
                //we want to open the settings tab by default.
                if (DeviceDisconnected)
                    this.RequestOperationTabSelection(_deviceSettingsTab);
            }
            else if (e.PropertyName == "DefaultTransport")
            {
                // A transport change is reported as a CurrentDeviceState change, whose getter
                // recomputes the Connecting flag.
                OnPropertyChanged("CurrentDeviceState");
            }
            // Forwarded in every case, including property names not handled above.
            if (DevicePropertyChanged != null)
                DevicePropertyChanged(sender, e);
        }

        /// <summary>
        /// Refreshes the UI only for this device and only when the Cancelable attribute changed;
        /// other attribute changes are ignored.
        /// </summary>
        private void DeviceAttributesChangedEventHandler(IDeviceAttributeChangedEventData data)
        {
            if (!data.Device.Equals(_device))
            {
                return;
            }

            if (data.ChangedAttribute != DeviceAttributeChangeItem.Cancelable)
            {
                return;
            }

            this.RefreshUI();
        }

        /// <summary>
        /// Only valid for a device; the connection controller is created by InitializeForDevice.
        /// </summary>
        public void RequestBrickedDeviceReconnection()
        {
            _deviceConnectionController.OnBrickedDeviceRetryConnectionRequested();
        }

        public void RequestMainContentChange(ApplicationWireframeContentViewModel contentViewModel)
        {
            // Content is replaced only for the desktop or a LegacyNormal device; for other device
            // types the request is ignored and the current application content stays.
            if (_device == null || Device.OsType == DeviceOsType.LegacyNormal)
            {
                _deviceViews[DeviceViewType.ApplicationContentView] = null;
                _deviceViews[DeviceViewType.ApplicationContentView] = contentViewModel;
                this.RefreshUI();
            }
        }

        /// <summary>
        /// Assigned during both device and desktop setup and attached to the respective settings
        /// view.
        /// </summary>
        public RegionManager SettingsRegionManager { get; private set; }

        public RegionManager DisconnectedRegionManager
        {
            get { return _disconnectedRegionManager; }
        }

        public void AddDeviceOperationTab(IDeviceOperationTab tab, OperationTabCategory category)
        {
            // Throws KeyNotFoundException if the category was not registered by
            // AddDeviceCategoryTab.
            var categoryTab = m_categoryTabs[category];

            Validate.AssertNotNull(tab);
            DeviceOperationTabViewModel existingTab = null;
            foreach (var catTab in m_categoryTabs.Values.ToList())
            {
                var existingTabs = catTab.SubTabs.ToList();
                existingTab = existingTabs.Find(y => (y.Object == tab));
            }

            if (existingTab != null)
            {
                LogService.Logger.Error("Operation tab item with already exists");
            }

            // Wraps the tab in a view model bound to this controller and its category.
            DeviceOperationTabViewModel operationTabVm = new DeviceOperationTabViewModel(this, categoryTab, tab);
            categoryTab.SubTabs.Add(operationTabVm);

            // resort
            List<DeviceOperationTabViewModel> existingTabs2 = new List<DeviceOperationTabViewModel>(categoryTab.SubTabs);
            // Rebuilds the sub-tab collection in ascending OrderIndex; OrderBy is stable, so equal
            // indexes keep insertion order. For example, -100000, -10000 and 0 appear in that
            // order.
            categoryTab.SubTabs.Clear();
            foreach (DeviceOperationTabViewModel x in existingTabs2.OrderBy(x => x.Object.OrderIndex))
            {
                categoryTab.SubTabs.Add(x);
            }
        }

        /// <summary>
        /// Adding the same category twice throws from Dictionary.Add before the tab model is
        /// touched.
        /// </summary>
        public void AddDeviceCategoryTab(OperationTabCategory category, string title)
        {
            DeviceCategoryTabViewModel categoryTab = new DeviceCategoryTabViewModel(this, category, title);
            m_categoryTabs.Add(category, categoryTab);
            TabModel.AddTab(categoryTab);
        }

        /// <summary>
        /// Lazily yields operation tabs category by category in dictionary enumeration order.
        /// </summary>
        private IEnumerable<DeviceOperationTabViewModel> EnumerateAllTabs()
        {
            foreach (DeviceCategoryTabViewModel tab in m_categoryTabs.Values)
            {
                foreach (DeviceOperationTabViewModel subTab in tab.SubTabs)
                {
                    yield return subTab;
                }
            }
        }

        /// <summary>
        /// An unknown tab resolves to null, which deselects the current tab without selecting
        /// another.
        /// </summary>
        public void RequestOperationTabSelection(IDeviceOperationTab tab)
        {
            var requestedTab  = EnumerateAllTabs().FirstOrDefault(x => x.Object == tab);
            RequestOperationTabSelection(requestedTab);
        }

        /// <summary>
        /// Matches by the layout content of each tab; an unknown content also deselects the current
        /// tab.
        /// </summary>
        public void RequestOperationTabSelection(ApplicationLayoutViewModel tabContent)
        {
            var requestedTab  = EnumerateAllTabs().FirstOrDefault(x => x.Object.LayoutContent == tabContent);
            RequestOperationTabSelection(requestedTab);
        }

        /// <summary>
        /// Unlike the other overloads, an unknown id leaves the current selection unchanged.
        /// </summary>
        public void RequestOperationTabSelection(string id)
        {
            var requestedTab  = EnumerateAllTabs().FirstOrDefault(x => x.Object.Id == id);
            if (requestedTab != null)
            {
                RequestOperationTabSelection(requestedTab);
            }
        }

        /// <summary>
        /// A pin of 0 looks up the view model with null instead of a pin; when found, the
        /// application switches to that view model's device and selects the tab there by id.
        /// </summary>
        public void RequestOperationTabSelection(string id, uint pin)
        {
            IDeviceViewModel deviceViewModel;
            if (pin != 0)
            {
                deviceViewModel = _appViewModel.GetDeviceViewModel(pin);
            }
            else
            {
                deviceViewModel = _appViewModel.GetDeviceViewModel(null);
            }

            if (deviceViewModel != null)
            {
                _appViewModel.SetCurrentViewToDevice(deviceViewModel.Device);
                deviceViewModel.RequestOperationTabSelection(id);
            }
        }

        public IDevice Device
        {
            get { return _device; }
        }

        /// <summary>
        /// Raises a Device notification so bindings re-read the device's properties.
        /// </summary>
        public void RefreshDevice()
        {
            OnPropertyChanged("Device");
        }

        /// <summary>
        /// Hands out at most one session at a time; while one is active this logs an error and
        /// returns null. The session is ended by disposing it, which calls UnblockView.
        /// </summary>
        public IDeviceViewControlSession GetDeviceViewWireFrameControl()
        {
            lock (_contentControlLocker)
            {
                if (_blockedViewSession != null)
                {
                    LogService.Logger.Error("The current device view block view session is not available.");
                    return null;
                }

                _blockedViewSession = new DeviceViewControlSession(this);
                OnPropertyChanged("IsBlockedSessionActive");
                return _blockedViewSession;
            }    
        }

        /// <summary>
        /// Returns false without refreshing when the same view model is already the blocked view.
        /// </summary>
        private bool BlockView(ApplicationWireframeContentViewModel vm)
        {
           if (PrepareBlockingState(vm))
           {  
                RefreshUI();
                return true;
           }
           
            return false;
        }

        /// <summary>
        /// Ends the session and removes any blocked view; the UI refreshes only if a blocked view
        /// was actually removed.
        /// </summary>
        internal void UnblockView()
        {
            // the session ends whether or not it blocked a view
            _blockedViewSession = null;
            OnPropertyChanged("IsBlockedSessionActive");
            if (_deviceViews.ContainsKey(DeviceViewType.BlockedView))
            {
                _deviceViews.Remove(DeviceViewType.BlockedView);
                RefreshUI();
            }
        }

        /// <summary>
        /// Synchronously marshals to the dispatcher thread via Invoke, so a caller on another
        /// thread waits until ContentView is re-published and the tab model refreshed.
        /// </summary>
        private void RefreshUI()
        {
            if (!_fullyConstructed) return;

            if (Thread.CurrentThread != Dispatcher.Thread)
            {
                Dispatcher.Invoke(new Action(RefreshUI));
                return;
            }

            OnPropertyChanged("ContentView");
            TabModel.RefreshEverything();
        }

        /// <summary>
        /// Adds or overwrites the entry for the given view type.
        /// </summary>
        private void AddDeviceView(DeviceViewType state, ApplicationWireframeContentViewModel content)
        {
            if (!_deviceViews.ContainsKey(state))
            {
                _deviceViews.Add(state, content);
            }
            else
            {
                _deviceViews[state] = content;
            }
        }

        /// <summary>
        /// Installs the view model as the blocked view unless that exact instance is already
        /// installed; a different view model replaces the current one.
        /// </summary>
        private bool PrepareBlockingState(ApplicationWireframeContentViewModel viewModel)
        {
            if (_deviceViews.ContainsKey(DeviceViewType.BlockedView))
            {
                var existingVm = _deviceViews[DeviceViewType.BlockedView];
                if (existingVm == viewModel)
                    return false;
            }

            AddDeviceView(DeviceViewType.BlockedView, viewModel);
            return true;
        }


        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public void ShowDialog(DesktopEmbeddedViewModelBase viewModel)
        {
            // The removal handler captures this view model, so each dialog removes only itself.
            DialogCollection.Add(viewModel);
            viewModel.OnFinished += delegate { this.DialogCollection.Remove(viewModel); };
        }

        /// <summary>
        /// Uses the CurrentDeviceState setter, so toggling the flag also refreshes the tab and work
        /// item models; the read side of each compound assignment also resyncs the Connecting flag.
        /// </summary>
        public void ToastPassword(bool passwordRequired)
        {
            if (passwordRequired)
            {
                // add password required
                CurrentDeviceState |= DeviceState.PasswordRequired;
            }
            else
            {
                // remove password required
                CurrentDeviceState &= ~(DeviceState.PasswordRequired);
            }
        }

        #region IDeviceViewModel Members

        public void ChangeShowHiddenDevices()
        {
        }

        /// <summary>
        /// Queued asynchronously on the dispatcher rather than selecting immediately.
        /// </summary>
        public void SelectThisDevice()
        {
            Dispatcher.BeginInvoke(new Action(() => _appViewModel.RequestTabSelection(TabModel, false)));
        }

        #endregion

        public DeviceOperationTabViewModel CurrentOperationTab
        {
            get { return _currentOperationTab; }
            set
            {
                _currentOperationTab = value;
                OnPropertyChanged("CurrentOperationTab");
            }
        }

        /// <summary>
        /// Re-applies the current operation tab, which deselects and reselects it and runs its
        /// OnActivated handler again.
        /// </summary>
        internal void SetSelected(bool selected)
        {
            TabModel.SetSelected(selected);

            RequestOperationTabSelection(CurrentOperationTab);
        }

        /// <summary>
        /// Deselects and clears the current tab and its content first, then selects the requested
        /// one; passing null leaves nothing selected.
        /// </summary>
        internal void RequestOperationTabSelection(DeviceOperationTabViewModel deviceOperationTabViewModel)
        {
            if (CurrentOperationTab != null)
            {
                CurrentOperationTab.SetSelected(false);
                CurrentOperationTab = null;

                // Clearing passes null, which for the desktop or a LegacyNormal device stores null
                // as the application content until the new tab's view is set below.
                RequestMainContentChange(null);
            }

            CurrentOperationTab = deviceOperationTabViewModel;
            if (CurrentOperationTab != null)
            {
                 if (CurrentOperationTab.Object.OnActivated != null)
                {
                    // The desktop reports a DevicePin of 0.
                    CurrentOperationTab.Object.OnActivated(this, new DeviceOperationTabActivationArgs { DevicePin = Device == null ? 0 : Device.PIN});
                }

                // The tab's view becomes the main content only where RequestMainContentChange
                // accepts changes.
                RequestMainContentChange(CurrentOperationTab.Object.View);
                CurrentOperationTab.SetSelected(true);
            }
        }



        /// <summary>
        /// Does nothing for the desktop, which has no device settings view model.
        /// </summary>
        internal void UpdateDeviceMemory(MemoryArgs memoryArgs)
        {
            if (_deviceSettingsViewModel != null)
            {
                _deviceSettingsViewModel.UpdateDeviceMemory(memoryArgs);
            }
        }

        /// <summary>
        /// Passes this controller's device, which is null for the desktop.
        /// </summary>
        public IGlobalOperationUILock AcquireGlobalOperationUILock(bool showBusyPrompt)
        {
            return _appViewModel.AcquireGlobalOperationUILock(_device,  showBusyPrompt);
        }

        /// <summary>
        /// One-shot helper that schedules a metadata refresh work item and logs the device's
        /// battery level; it also acts as the client identity for that work item.
        /// </summary>
        private class DeviceStatusRefresher : IDeviceClient, ISchedulerClient
        {
            private readonly IDevice _device;

            public DeviceStatusRefresher(IDevice device)
            {
                LogService.Logger.DebugFormat("Creating status refresh watchdog for device [{0}]", device.PIN);
                _device = device;
            }

            /// <summary>
            /// Creates the work item through the device work factory using SCMANAGERMODE transport
            /// and schedules it on the device's own scheduler.
            /// </summary>
            public void RefreshDeviceStatus()
            {
                var tokenSource = new CancellationTokenSource();

                var refreshWorkItem =
                _device.WorkFactory.CreateDeviceOperationWorkItem(
                    this,
                    "Refresh device status",
                    null,
                    TransportType.SCMANAGERMODE,
                    true,
                    WorkType.DeviceOperationMetadataRefresh,
                    (device, token, result) =>
                    {
                        // The callback acts only when acquiring the device succeeded; other
                        // results are ignored silently.
                        if (result == DeviceAcquireResult.Success)
                        {
                            try
                            {
                                IHandheldAgentService svc = device.GetHandheldAgentService(token, HandheldAgentLoadType.LowLevelService );
                                LogService.Logger.DebugFormat("Device {0} status refreshed, Battery level: {1}", _device.PIN,
                                svc.GetDeviceStatus().BatteryLevel);
                            }
                            catch (DeviceConnectionException ex)
                            {
                                // Quiet single error logging...
                                LogService.Logger.ErrorFormat("RefreshDeviceProperties DeviceConnectionException exception: detail error = {0}, message: {1}", ex.ErrorCode,ex.Message);
                            }
                            catch (Exception exc)
                            {
                                LogService.Logger.Error("RefreshDeviceProperties exception", exc);
                            }
                        }
                    },
                    tokenSource.Token);

                // Returns once the item is queued; the refresh itself runs later on the scheduler.
                _device.WorkScheduler.Schedule(refreshWorkItem);
            }

            public string Status
            {
                get { return "Refresh device status"; }
            }

            /// <summary>
            /// Supplies no context string for any id.
            /// </summary>
            public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
            {
                return false;
            }

            public string Name
            {
                get { return "DeviceStatusRefresher"; }
            }
        }

        /// <summary>
        /// Returned by GetDeviceViewWireFrameControl; every call goes back to the owning
        /// controller, and disposing it ends the session.
        /// </summary>
        public class DeviceViewControlSession : IDeviceViewControlSession, IDisposable
        {
            private readonly DeviceViewContentController _deviceViewController;
            private bool _globalSplat;

            public DeviceViewControlSession(DeviceViewContentController deviceViewController)
            {
                _deviceViewController = deviceViewController;
            }

            /// <summary>
            /// Both overloads return false when the given content is already the blocked view.
            /// </summary>
            public bool BlockView(ApplicationWireframeContentViewModel blockingContentViewModel)
            {
                return _deviceViewController.BlockView(blockingContentViewModel);
            }

            /// <summary>
            /// Wraps plain content the same way the disconnected view is wrapped before blocking
            /// with it.
            /// </summary>
            public bool BlockView(ApplicationContentViewModel blockingContentViewModel)
            {
                return _deviceViewController.BlockView(new BlockedStateCommonViewModel(_deviceViewController.Device, blockingContentViewModel));
            }

            /// <summary>
            /// Stored locally and mirrored to the tab model when one exists.
            /// </summary>
            public bool GlobalSplat
            {
                get
                {
                    return _globalSplat;
                }
                set
                {
                    _globalSplat = value;

                    if (_deviceViewController.TabModel != null)
                      _deviceViewController.TabModel.GlobalSplatEnabled = value; 
                }
            }

            /// <summary>
            /// Clears the global splat on the tab model and then unblocks, restoring the normal
            /// content view.
            /// </summary>
            public void Dispose()
            {
                _deviceViewController.TabModel.GlobalSplatEnabled = false;
                _deviceViewController.UnblockView();
            }


        }
    }
}
