namespace CalneVio.Shell.ViewModel
{
	#region Using Directives
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Timers;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Interop;
	using System.Windows.Threading;
	using Interop.PeerManagerLib;
	using Microsoft.Practices.Prism.Commands;
	using Microsoft.Practices.Prism.Events;
	using Unity;
	using Unity.Lifetime;
	using Torrora.Common.Utilities;
	using Torrora.Common.Utilities.Events;
	using Torrora.Common.Utilities.Notification;
	using Torrora.Common.Utilities.RegistryManager;
	using CalneVio.Common;
	using CalneVio.Common.Commands;
	using CalneVio.Common.Constants;
	using CalneVio.Common.Dialogs;
	using CalneVio.Common.Models;
	using CalneVio.Common.Events;
	using CalneVio.Common.Notifications;
	using CalneVio.Common.Resources;
	using CalneVio.Common.Utils;
	using CalneVio.Common.ViewModel;
	using CalneVio.Services.GalraTro;
	using CalneVio.Services.Common.Scheduler;
	using CalneVio.Services.Configuration;
	using CalneVio.Services.Device;
	using CalneVio.Services.Interfaces;
	using ApplicationCommands = CalneVio.Common.Commands.ApplicationCommands;
	using CalneVio.Shell.Interfaces;
	using CalneVio.Shell.Model;
	using CalneVio.Shell.Resources;
	using CalneVio.Shell.ViewModel.DeviceSwitchWizard;
	using CalneVio.Shell.Views;
	using Device = CalneVio.Services.DeviceManager.Device;
	using DeviceManager = CalneVio.Services.DeviceManager.DeviceManager;
	#endregion

	/// <summary>
	/// Main application view model for GallaVia Link Main Window to leverage.
	/// </summary>
	public class CaltaNoViewModel : MainWireframeContentViewModel, IDesktopDeviceManager, IDesktopEmbeddedViewService, IInternalDesktopViewController
	{
		#region Internal classes

		/// <summary>
		/// The getter reports false once the application is exiting, whatever the stored value. The
		/// event fires only when the stored value changes.
		/// </summary>
		public class DeviceConnectionManager : IDeviceConnectionManager
		{
			public bool _autoConnectionEnabled = true;

			public bool AutoConnectionEnabled
			{
				get
				{
					return _autoConnectionEnabled && !DesktopApplication.IsExiting;
				}
				set
				{
					if (value == _autoConnectionEnabled)
					{
						return;
					}

					_autoConnectionEnabled = value;
					Eventer.Raise(this, OnAutoConnectionEnabledUpdate);
				}
			}

			public event EventHandler OnAutoConnectionEnabledUpdate;
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed. Suppression is OK here.")]
		public class InternalDesktopViewController : IInternalDialogController
		{
			#region Members
			private readonly CaltaNoViewModel _viewModel;
			private readonly DesktopEmbeddedDialogManager _dialogService;
			private DeviceViewContentController _activeDevice;
			#endregion

			#region Constructors

			/// <summary>
			/// Merges the global dialog collection with the dialogs of at most one device at a
			/// time.
			/// </summary>
			internal InternalDesktopViewController(CaltaNoViewModel viewModel, ObservableCollection<DesktopEmbeddedViewModelBase> globalCollection)
			{
				_viewModel = viewModel;
				_dialogService = new DesktopEmbeddedDialogManager();

				if (globalCollection != null)
				{
					_dialogService.AddDialogCollection(globalCollection);
				}
			}
			#endregion

			#region IDialogController Members
			public ObservableCollection<EmbeddedContentViewModel> DialogCollection
			{
				get
				{
					return _dialogService.DialogCollection;
				}
			}

			/// <summary>
			/// An unknown device is logged and leaves the previous device's dialogs in place.
			/// Otherwise the old collection is removed before the new one is added.
			/// </summary>
			public void SetActiveDeviceDialogs(IDevice device)
			{
				var vm = _viewModel.GetDeviceViewModel(device);
				if (vm == null)
				{
					LogService.Logger.ErrorFormat("Unable to retrieve dialog service for device");
					return;
				}

				if (_activeDevice != null)
				{
					_dialogService.RemoveDialogCollection(_activeDevice.DialogCollection);
				}

				_activeDevice = vm;
				_dialogService.AddDialogCollection(vm.DialogCollection);
			}
			#endregion
		}

		#endregion

		#region Properties

		/// <summary>
		/// Direct reference to the UnityContainer, rather than relying
		/// on Application Resolver.
		/// </summary>
		private IUnityContainer Resolver { get; set; }

		/// <summary>
		/// View Header
		/// </summary>
		public override string DisplayName
		{
			get
			{
				return "CaltaNoViewModel";
			}
		}

        /// <summary>
        /// Direct reference to the device manager.
        /// </summary>
        private DeviceManager InternalDeviceManager { get; set; }

        /// <summary>
        /// device vm that is currently selected
        /// </summary>
        private DeviceViewContentController _selectedDeviceViewModel;

		/// <summary>
		/// Currently selected device view.
		/// </summary>
		public DeviceViewContentController SelectedDeviceViewModel
		{
			get
			{
				lock (_selectedDeviceLocker)
				{
					return _selectedDeviceViewModel;
				}
			}
			set
			{
				lock (_selectedDeviceLocker)
				{
					// Null and the current value are both ignored, so no events fire.
					if (value == null)
						return;

					if (value == _selectedDeviceViewModel)
						return;

					if (_selectedDeviceViewModel != null)
					{
						// Detaches the old device's dialogs and content handler before the switch,
						// so only the selected device's dialogs stay merged.
						_dialogService.RemoveDialogCollection(_selectedDeviceViewModel.DialogCollection);
						_selectedDeviceViewModel.PropertyChanged -= OnSelectedDeviceViewModelPropertyChanged;
					}

					_selectedDeviceViewModel = value;
                    UpdateSelectedDeviceView();

 					// The field is already updated here, so the handler registered in the
 					// constructor sees the same device and does not call SetCurrentViewToDevice
 					// again.
 					InternalCommands.SelectedDeviceChangedCommand.Execute(_selectedDeviceViewModel.Device);
                    _dialogService.AddDialogCollection(_selectedDeviceViewModel.DialogCollection);
					_selectedDeviceViewModel.PropertyChanged += OnSelectedDeviceViewModelPropertyChanged;

					if (_selectedDeviceViewModel != null)
					{
						 _selectedDeviceViewModel.TabModel.IsSelected = true;
					}

					// Logging is guarded so that a failing ToString cannot stop the property
					// change notification below.
					try
					{
                        String device = _selectedDeviceViewModel.Device == null ? "<desktop>" : _selectedDeviceViewModel.Device.ToString();
						LogService.Logger.DebugFormat("MainWindow switching to tab [{0}]", device);
					}
					catch (Exception)
					{
					}

					OnPropertyChanged("SelectedDeviceViewModel");
				}
			}
		}

		/// <summary>
		/// Is the global lock being held - defines if the user should be able to select a device and interact with it.
		/// </summary>
		public bool GlobalUiLocked
		{
			// True while a GlobalOperationUILock token is outstanding, until its Dispose releases
			// it.
			get { return _globalUILock != null; }
		}

		/// <summary>
		/// Application options
		/// </summary>
		public ApplicationOptions ApplicationOptions { get; private set; }

    /// <summary>
    /// Returns true if there is a work item in the status bar
    /// </summary>
    public bool HasWorkItemRunningInStatusBar
    {
      get { return _statusBar.ActiveWorkNotifications != null; }
    }
		#endregion

		#region Commands

		/// <summary>
		/// Create Logs command.
		/// </summary>
		public ICommand CreateLogsCommand { get; private set; }

		#endregion

    #region Fields

    /// <summary>
    /// Lock object for the global UI lock.
    /// </summary>
    private readonly object _lock_globalUILock = new object();

    private readonly ApplicationNotificationsController _applicationNotifications;
    private readonly DeviceConnectionManager _deviceConnectionManager;
    private readonly object _selectedDeviceLocker;
    private readonly List<IDevice> _unknownDeviceList;
    private readonly DeviceViewContentController _desktopViewController;
    private readonly DeviceNavigationViewModel _deviceNavigation;
    private readonly ApplicationStatusBarViewModel _statusBar;
    private System.Timers.Timer _midnightTimer;
    private bool m_inAddDeviceToVMList;
    /// <summary>
    /// Non-null while a caller holds device management control; it is the token that caller must
    /// hand back.
    /// </summary>
    private object _deviceManagementOverrideToken;
    private GlobalOperationUILock _globalUILock;

    #endregion Fields

    #region Constructors

    /// <summary>
		/// Constructor.
		/// </summary>
		public CaltaNoViewModel()
		{
			CurrentDeviceList = new ObservableCollection<DeviceViewContentController>();

			Resolver = DesktopApplication.Resolver;

			_unknownDeviceList = new List<IDevice>();
			_selectedDeviceLocker = new object();

			_globalDialogs = new ObservableCollection<DesktopEmbeddedViewModelBase>();
			_dialogService = new DesktopEmbeddedDialogManager();
			// The global dialogs are always part of the merged DialogCollection. Device
			// collections are added and removed as the selection changes.
			_dialogService.AddDialogCollection(_globalDialogs);
			DialogCollection = _dialogService.DialogCollection;

			_deviceConnectionManager = new DeviceConnectionManager();

			ApplicationCommands.ApplicationExiting.RegisterCommand(
                new CalneVio.Common.CommandBase(
				p =>
				{
					this.ApplicationExitingCommand(null);
				}));

			ApplicationCommands.ApplicationDispose.RegisterCommand(
                new CalneVio.Common.CommandBase(
				p =>
				{
					this.ApplicationDisposeCommand(null);
				}));

			ApplicationCommands.ApplicationForgetDevice.RegisterCommand(
                new CalneVio.Common.CommandBase(
				p =>
				{
					this.ApplicationForgetDeviceCommand(p as CalneVio.Services.Device.IDevice);
				}));

			InternalCommands.HasDeviceExecutedOneWayPimSyncCommand.RegisterCommand(
				new DelegateCommand<InternalCommands.HasDeviceExecutedOneWayPimSyncCommandData>(
				p =>
				{
					DeviceViewContentController viewModel = this.GetDeviceViewModel(p.Device);

					if (viewModel == null)
					{
						return;
					}

					p.HasDeviceExecutedOneWayPimSync = viewModel.DeviceSettings.HasRunOneWayPimSync();
				}));

			var queryApplicationExit = new DelegateCommand<InternalCommands.QueryApplicationExitData>(this.OnQueryApplicationExit);
			InternalCommands.QueryApplicationExit.RegisterCommand(queryApplicationExit);

			ApplicationCommands.EnlistDeviceSwitchingCommand.RegisterCommand(new CalneVio.Common.CommandBase(
				p => ((DeviceSwitchCoordinatorModel)p).RequestParticipation(new BackupRestoreSwitchMemberModel((DeviceSwitchCoordinatorModel)p, Resolver.Resolve<ConfigurationService>()))));
			InternalCommands.LaunchRestoreDialog.RegisterCommand(new CalneVio.Common.CommandBase(p => this.LaunchRestoreDialogExecute((uint)p)));
			InternalCommands.WizardSetSyncStatusCommand.RegisterCommand(new DelegateCommand<InternalCommands.WizardSetSyncStatusData>(this.WizardSetSyncStatusExecute));
			// Switches only when the device differs from the selected one, so executing this
			// command from the SelectedDeviceViewModel setter does not loop.
			InternalCommands.SelectedDeviceChangedCommand.RegisterCommand(new CalneVio.Common.CommandBase(
				p => { if (p is IDevice && SelectedDeviceViewModel.Device != p) this.SetCurrentViewToDevice((IDevice)p); }));

			IEventAggregator eventAggregator = Resolver.Resolve<IEventAggregator>();

			// Listen for the application insatnce initialized event
			eventAggregator.GetEvent<ApplicationInitializedEvent>().Subscribe(data => ApplicationInitializedHandler(data), ThreadOption.PublisherThread);

			InternalDeviceManager = Resolver.Resolve<IDeviceManager>() as DeviceManager;

			// Registered as singletons, so later resolves of these interfaces get this instance.
			Resolver.RegisterInstance<IDesktopDeviceManager>(this, new ContainerControlledLifetimeManager());
			Resolver.RegisterInstance<IDesktopEmbeddedViewService>(this, new ContainerControlledLifetimeManager());
			Resolver.RegisterInstance<IInternalDesktopViewController>(this, new ContainerControlledLifetimeManager());

			// Registered as both INotificationsService and INotifier. The restore and log code
			// resolves INotifier and reaches this controller.
			_applicationNotifications = new ApplicationNotificationsController();
			Resolver.RegisterInstance<INotificationsService>(_applicationNotifications);
			Resolver.RegisterInstance<INotifier>(_applicationNotifications);

			Resolver.RegisterInstance<CaltaNoViewModel>(this, new ContainerControlledLifetimeManager());
			Resolver.RegisterInstance<TipCollectionViewModel>("MainAppTips", base.TipCollection, new ContainerControlledLifetimeManager());

			// Load application settings.
			this.ApplicationOptions = new ApplicationOptions();

			// Listen for the device connected event.
			eventAggregator.GetEvent<DeviceConnectedEvent>().Subscribe(device => DeviceConnectedEventHandler(device), ThreadOption.UIThread);

			// Listen for the device disconnected event.
			eventAggregator.GetEvent<DeviceDisconnectedEvent>().Subscribe(device => DeviceDisconnectedEventHandler(device), ThreadOption.UIThread);

			// Listen for the inoperative update event
			eventAggregator.GetEvent<DeviceInoperativeUpdateEvent>().Subscribe(device => DeviceInoperativeUpdateEventHandler(device), ThreadOption.UIThread);

			// Listen for the device transition event
			eventAggregator.GetEvent<DeviceTransitionEvent>().Subscribe(eventData => DeviceTransitionEventHandler(eventData), ThreadOption.UIThread);

			InternalCommands.DeviceMemoryInformationUpdated.RegisterCommand(new DelegateCommand<MemoryEventArgs>(
				p =>
				{
					DeviceViewContentController viewModel = this.GetDeviceViewModel(p.PIN);

					if (viewModel != null)
					{
						viewModel.UpdateDeviceMemory(p.MemoryArgs);
					}
				}));

			_deviceNavigation = new DeviceNavigationViewModel(this);
			_deviceNavigation.ViewSource = new DeviceNavigationBarView { DataContext = _deviceNavigation };
			base.SideContent = _deviceNavigation;

			_statusBar = new ApplicationStatusBarViewModel(this, _applicationNotifications.ViewModel, _applicationNotifications);
			  base.FooterContent = _statusBar;

			// Add the desktop VM to the collections.
			_desktopViewController = new DeviceViewContentController(this, null, null, -1);
			// The desktop is the entry whose Device is null, created with index -1. The
			// null-device and PIN 0 lookups both find it.
			CurrentDeviceList.Add(_desktopViewController);

			IEnumerable<IDevice> knownDevices = InternalDeviceManager.KnownDevices;

			List<IDevice> forgetDevices = new List<IDevice>();
			// Forgetting is deferred until the loop over KnownDevices ends, since
			// ForgetDeviceExecute calls ForgetDevice on the same device manager.
			foreach (IDevice device in knownDevices)
			{
				bool forgetDevice = DeviceConnectionController.ForgetDeviceOnDisconnect(device);
				if (forgetDevice)
				{
					forgetDevices.Add(device);
				}
				else
				{
					// This add skips the check for in AddDeviceToVMList, as the active device check
					// happens in the device manager on a seperate thread.
					InternalAddDevice(device);
				}
			}

			foreach (IDevice device in forgetDevices)
			{
				ForgetDeviceExecute(device);
			}

			// First fires at the next local midnight, then re-arms itself.
			SetupRefreshAtMidnightTimer();

			var topBar = new TopBarViewModel();
			topBar.GalraTroViewModel = new GalraTroStatusViewModel();
			base.HeaderContent = topBar;
            // Runs after the known devices are added, so the desktop tab is selected at startup
            // even if a USB device was selected during the loop.
            RequestTabSelection(_desktopViewController.TabModel);

			_deviceNavigation.AddDesktop(_desktopViewController);
		    _statusBar.AddDesktop(_desktopViewController);

			CreateLogsCommand = new CalneVio.Common.CommandBase(CreateLogsExecute, CreateLogsCanExecute);
			ApplicationCommands.ReportBugCommand.RegisterCommand(CreateLogsCommand);
			InitializeConnectionTip();

			// Regularly scan for devices being hosted on a different PC
			DispatcherTimer foreignOwnerCheckTimer = new DispatcherTimer();
			foreignOwnerCheckTimer.Interval = new TimeSpan(0, 5, 0);//every 5 minutes
			foreignOwnerCheckTimer.Tick += delegate(object s, EventArgs e)
			{
				// DispatcherTimer ticks on the UI thread, the same thread on which
				// RemoveDeviceFromVMList changes this list.
				foreach (DeviceViewContentController controller in CurrentDeviceList)
				{
					controller.RefreshDeviceStatus();
				}
			};
			foreignOwnerCheckTimer.Start();
		}

		/// <summary>
		/// Sets up the connection tips, which depend on the connected devices and the signed in account.
		/// </summary>
		private void InitializeConnectionTip()
		{
			GalraTroService bbidService = DesktopApplication.Resolver.Resolve<IGalraTroService>() as GalraTroService;

			TipViewModel connectionTipNoBbid = new TipViewModel
			{ TipBody = CalneVio.Common.Resources.Language.TipConnectionNoBbid };
			TipViewModel connectionTipYesBbid = new TipViewModel
			{ TipBody = CalneVio.Common.Resources.Language.TipConnectionYesBbid };
			Action updateConnectionTip = () =>
			{
				try
				{
					// The desktop entry is always in the list, so this is true only when no device
					// controller exists.
					bool oneDeviceConnected = this.CurrentDeviceList.Count < 2;
					bool bbidAvailable = bbidService.CurrentPrincipal != null;

					connectionTipNoBbid.IsValid = oneDeviceConnected && !bbidAvailable;
					connectionTipYesBbid.IsValid = oneDeviceConnected && bbidAvailable;
				}
				catch (Exception e)
				{
					LogService.Logger.Error("Unexpected exception: " + e);
				}
			};
			updateConnectionTip();
			bbidService.OnCurrentPrincipalChanged += delegate(object s, EventArgs e)
			{
				// The principal may change on another thread, so the update is marshalled to the
				// UI thread. The collection handler below runs on whichever thread changes the
				// list.
				Application.Current.Dispatcher.BeginInvoke(updateConnectionTip, new object[0]);
			};
			this.CurrentDeviceList.CollectionChanged += delegate(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
			{
				updateConnectionTip();
			};
			base.TipCollection.AddTip(connectionTipNoBbid);
			base.TipCollection.AddTip(connectionTipYesBbid);
		}
		#endregion

    #region GlobalOperationUILock

		private class GlobalOperationUILock : IGlobalOperationUILock, IDisposable
		{
			private CaltaNoViewModel _mbbvm;

			/// <summary>
			/// Dispose releases the global lock. A second Dispose finds another lock or none, and
			/// is only logged.
			/// </summary>
			public GlobalOperationUILock(CaltaNoViewModel mbbvm)
			{
				_mbbvm = mbbvm;
			}

			public void Dispose()
			{
				_mbbvm.ReleaseGlobalOperationUILock(this);
			}
		}

    #endregion

		internal void RequestTabSelection(DeviceTabViewModel tabItem, bool pin = false)
		{
			LogService.Logger.InfoFormat("RequestTabSelection -- Begin");

			// Selection is refused while a global operation holds the UI lock.
			if (GlobalUiLocked)
			{
				LogService.Logger.InfoFormat("RequestTabSelection -- Rejected - UI is locked (GlobalUiLock)");
				return;
			}

			if (tabItem != null)
			{
				if (SelectedDeviceViewModel != null)
				{
					if (SelectedDeviceViewModel == tabItem.ViewContentController)
						LogService.Logger.InfoFormat("RequestTabSelection -- Requested switch to same tab");

					// The old selection is cleared even when the same tab is requested again.
					SelectedDeviceViewModel.SetSelected(false);
				}
				
				// Update
				SelectedDeviceViewModel = tabItem.ViewContentController;
				
				SelectedDeviceViewModel.SetSelected(true);
			}
			else
			{
				LogService.Logger.WarnFormat("RequestTabSelection -- Requested switch to null tab!");
				if (SelectedDeviceViewModel != null)
				{
					SelectedDeviceViewModel.SetSelected(false);
				}
			}

			// Pinning needs a tab; the device order is refreshed even for a null request.
			if (pin && tabItem != null)
			{
				LogService.Logger.InfoFormat("RequestTabSelection -- Pinning");
				_deviceNavigation.PinTab(tabItem.ViewContentController);
			}

			_deviceNavigation.UpdateDeviceOrder();

			LogService.Logger.InfoFormat("RequestTabSelection -- End");
		}

		/// <summary>
		/// Sets the device that is currently in focus as the desktop view.
		/// This will happen if the device is currently in focus, and the device
		/// is removed from the desktop.
		/// </summary>
        /// <param name="device">the device to set as current view if its selected</param>
		public void SetCurrentViewToDesktopIfDeviceIsSelected(IDevice device)
		{
			if (SelectedDeviceViewModel == null)
			{
				return;
			}

			// If the desktop is selected, or the device is null, nothing changes.
			if (device != null && SelectedDeviceViewModel.Device != null && SelectedDeviceViewModel.Device.Equals(device))
			{
                DeviceViewContentController desktopVm = CurrentDeviceList.Where(d => d.Device == null).FirstOrDefault();
                if (desktopVm != null)
                {
                    RequestTabSelection(desktopVm.TabModel);
                }
			}
		}

		/// <summary>
		/// Restores a backup file that the user chooses onto the phone.
		/// </summary>
		private void LaunchRestoreDialogExecute(uint pin)
		{
			DeviceViewContentController controller = this.GetDeviceViewModel(pin);
			var dialog = new Microsoft.Win32.OpenFileDialog { Filter = CalneVio.Shell.Resources.Language.Restore + " (*.bbb)|*.bbb", InitialDirectory = BackupRestoreSwitchMemberModel.BackupFolder.NativePath };
			// The file dialog is not shown for an unknown PIN, because of the short-circuit.
			if (controller == null || dialog.ShowDialog() != true)
			{
				return;
			}
			// As the phone's other work: in its work queue, with its progress in the status bar and its failure as a notification.
			var progress = new ProgressViewModel { CancelEnabled = true, ToastDescription = CalneVio.Shell.Resources.Language.RestoreDescription };
			INotifier notifier = Resolver.Resolve<INotifier>();
			Action<IDevice> notifyFailure = device => notifier.Notify(new NotificationMessage { Target = device, Title = CalneVio.Shell.Resources.Language.DeviceSwitchRestoreErrorCaptionText, Message = dialog.FileName, Severity = NotificationSeverity.Warning });
			// Runs through the phone's work queue over USB. The callback receives the acquire
			// result, and a restore is attempted only on Success.
			IWorkItem workItem = controller.Device.WorkFactory.CreateDeviceOperationWorkItem(controller.DeviceSettings, CalneVio.Shell.Resources.Language.Restore, progress,
				TransportType.USB, true, WorkType.Execute, (device, token, result) =>
				{
					bool restored = false;
					try
					{
						// The progress callback reports the percentage and returns false once the
						// user cancels.
						restored = result == DeviceAcquireResult.Success && device.Restore(dialog.FileName, p => { progress.ProgressPercentage = p; return !progress.IsCancelled; });
					}
					catch (Exception e)
					{
						LogService.Logger.Error("Restore of " + dialog.FileName + " failed", e);
					}
					LogService.Logger.InfoFormat("Restore of {0} onto {1}: {2}", dialog.FileName, pin, restored);
					// A user cancel is not treated as a failure and raises no notification.
					if (!restored && !progress.IsCancelled)
					{
						notifyFailure(device);
					}
				}, CancellationToken.None);
			// If the scheduler refuses the item, the failure is reported here instead.
			if (!controller.Device.WorkScheduler.Schedule(workItem))
			{
				notifyFailure(controller.Device);
			}
		}

		/// <summary>
		/// Records the phone's sync and camera auto-import choices in its configuration section.
		/// </summary>
		private void WizardSetSyncStatusExecute(InternalCommands.WizardSetSyncStatusData data)
		{
			ConfigurationManager configMgr = Resolver.Resolve<ConfigurationManager>();
			// Stored under a section named by the PIN. ForgetDeviceExecute removes that section,
			// and these settings with it.
			ConfigurationSection deviceSection = configMgr.LoadOrCreateConfigurationSection(configMgr.DeviceConfiguration, data.Device.PIN.ToString());
			ConfigurationSection wizardSection = configMgr.LoadOrCreateConfigurationSection(deviceSection, "NewDeviceWizard");
			ConfigurationSetting syncEnabled = configMgr.LoadOrCreateConfigurationSetting(wizardSection, "SyncEnabled", false);
			ConfigurationSetting autoImportCameraEnabled = configMgr.LoadOrCreateConfigurationSetting(wizardSection, "AutoImportCameraEnabled", false);
			syncEnabled.SetValue(data.SyncEnabled);
			syncEnabled.Commit();
			autoImportCameraEnabled.SetValue(data.AutoImportCameraEnabled);
			autoImportCameraEnabled.Commit();
			// Each setting is committed, then the whole configuration is written once.
			Resolver.Resolve<ConfigurationService>().SaveConfiguration();
		}

        /// <summary>
        /// Forces the view to change to device specific view.
        /// </summary>
        /// <param name="device">device whose view to change to</param>
        public void SetCurrentViewToDevice(IDevice device)
        {
            DeviceViewContentController device_vm = CurrentDeviceList.Where(d => d.Device == device).FirstOrDefault();
            if (device_vm != null)
            {
                RequestTabSelection(device_vm.TabModel);
            }
        }

        private void UpdateSelectedDeviceView()
        {
            // Assigns only on a change, so the same content view is not set again.
            if ((SelectedDeviceViewModel.ContentView == null) || !SelectedDeviceViewModel.ContentView.Equals(ApplicationWireframeContent))
            {
                ApplicationWireframeContent = SelectedDeviceViewModel.ContentView;
            }
        }



		#region IDeviceEmbeddedViewService

		private readonly ObservableCollection<DesktopEmbeddedViewModelBase> _globalDialogs;
		private readonly DesktopEmbeddedDialogManager _dialogService;

        public IInternalDialogController CreateDialogController()
		{
            // Each controller starts with the global dialogs; device dialogs are added by
            // SetActiveDeviceDialogs.
            return new InternalDesktopViewController(this, _globalDialogs);
		}


		#endregion


		#region ApplicationEmbeddedViewService

        public bool RaiseDeviceEmbeddedView(IDevice device, DesktopEmbeddedViewModelBase viewModel)
		{
			IDeviceViewModel tab = this.GetDeviceViewModel(device);
			if (tab == null)
				return false;

			tab.ShowDialog(viewModel);
			return true;
		}

        public bool RaiseDeviceEmbeddedView(uint devicePin, DesktopEmbeddedViewModelBase viewModel)
		{
			IDeviceViewModel tab = this.GetDeviceViewModel(devicePin);
			if (tab == null)
				return false;

			tab.ShowDialog(viewModel);
			return true;
		}

        /// <summary>
        /// Raises an event with the specified view model.
        /// </summary>
        /// <param name="viewModel">View model to raise the event with.</param>
        public bool RaiseGlobalDesktopEmbeddedView(DesktopEmbeddedViewModelBase viewModel)
        {
            // checked and added together on the UI thread, which owns the list
            DispatcherActionBeginInvoke(() =>
            {
                lock (_globalDialogs)
                {
                    // A view with the same UniqueId as a queued one is dropped. The removal on
                    // OnFinished is also dispatched to the UI thread.
                    if (!_globalDialogs.Any(x => x.UniqueId.Equals(viewModel.UniqueId)))
                    {
                        _globalDialogs.Add(viewModel);
                        viewModel.OnFinished += delegate(Object sender, EventArgs args)
                        {
                            DispatcherActionBeginInvoke(() => _globalDialogs.Remove(viewModel));
                        };
                    }
                }
            });

            // Returns true before the add runs, and also when the view is dropped as a duplicate.
            return true;
        }

		#endregion

		#region

		/// <summary>
		/// Executed when the application is exiting.
		/// </summary>
		/// <param name="data">Void object.</param>
		protected void ApplicationExitingCommand(VoidType data)
		{
			// Exiting stops the device manager; the separate dispose command disposes it.
			InternalDeviceManager.Stop();
		}

        /// <summary>
		/// Executed when the application is exiting.
		/// </summary>
		/// <param name="data">Void object.</param>
		protected void ApplicationDisposeCommand(VoidType data)
        {
            ((IDisposable)InternalDeviceManager).Dispose();
		}

		/// <summary>
		/// Used to notify the UI that the application has completed intializing.
		/// </summary>
		/// <param name="data">Void object.</param>
		private void ApplicationInitializedHandler(VoidType data)
		{
			// Start device manager
			InternalDeviceManager.Start(new WindowInteropHelper(Application.Current.MainWindow).Handle);

			// Sent after the device manager starts, so listeners receive the devices added during
			// construction.
			InternalCommands.DeviceListUpdatedCommand.Execute(GenerateCurrentDeviceVMList());
		}

		/// <summary>
		/// Query Application shutdown
		/// </summary>
		private void OnQueryApplicationExit(InternalCommands.QueryApplicationExitData e)
		{
			if (ScopedShutdownBlocker.IsShutdownBlocked)
			{
				// One reason per line. Reason is left untouched when shutdown is not blocked.
				e.Reason = String.Join(Environment.NewLine, ScopedShutdownBlocker.Reasons);
			}
		}

		private void SetupRefreshAtMidnightTimer()
		{
			// Created once; the Elapsed handler re-arms the same timer.
			if (_midnightTimer == null)
			{
				_midnightTimer = new System.Timers.Timer();

				_midnightTimer.Elapsed += delegate
				{
					// Refresh
					InternalCommands.RefreshAtMidnight.Execute(null);

					// Setup next trigger
					SetupRefreshAtMidnightTimer();
				};
			}


			// At 23:59:30 the interval is 30,000 ms. AutoReset is false, so each arming fires once
			// and the interval is recomputed for the next night.
			TimeSpan span = (DateTime.Today.AddDays(1) - DateTime.Now);
			_midnightTimer.Interval = span.TotalMilliseconds;
			_midnightTimer.AutoReset = false;
			_midnightTimer.Start();
		}


		/// <summary>
		/// Executed when the device inoperative status has been updated. This is early in the
		/// connection cycle. We key off this event. This is used to add devices that are in
		/// a bad state (e.g. they cannot be used at tall)
		/// </summary>
		/// <param name="device">Device into operative event data.</param>
		private void DeviceInoperativeUpdateEventHandler(IDevice device)
		{
			LogService.Logger.InfoFormat("DeviceInoperativeUpdateEventHandler.  Device: {0} Transport: {1}", device, device.DefaultTransport);
			AddDeviceToVMList(device);
		}

		/// <summary>
		/// Signaled when a device is attached to the desktop.
		/// </summary>
		/// <param name="device">Device that got connected to the desktop.</param>
		private void DeviceConnectedEventHandler(IDevice device)
		{
			LogService.Logger.InfoFormat("DeviceConnectedEventHandler.  Device: {0} Transport: {1}", device, device.DefaultTransport);
            // Forgetting, unblacklisting and tab selection apply only to devices that support USB.
            bool isUsbTransportForDevice = device.TransportSupported(TransportType.USB);
			if (isUsbTransportForDevice)
			{
                //does this device get forgotten on disconnect?
                bool forgetDevice = DeviceConnectionController.ForgetDeviceOnDisconnect(device);
                // QNX devices are not forgotten on connect; DeviceDisconnectedEventHandler forgets
                // them on disconnect.
                if (forgetDevice && device.OsType != DeviceOsType.QNX)
                {
                    ForgetDeviceExecute(device);
                    return;
                }
                else
                {
                    // Remove the device from the blacklist.
                    try
                    {
                        // Reverses the blacklisting done when the user forgot the device. A
                        // failure is logged, and the connection continues.
                        IPeerManager2 pCon = (new PeerManager()) as IPeerManager2;
                        if (pCon != null)
                        {
                            pCon.BlacklistDevice(device.sPIN, false);
                        }
                    }
                    catch (Exception)
                    {
                        LogService.Logger.ErrorFormat("An exception occured unblacklisting device. {0}", device);
                    }

                    DeviceViewContentController controller = GetDeviceViewModel(device);
                    //is it currently selected and should we just switch to it?
                    if (controller != null && controller.Device.TransportSupported(TransportType.USB))
                    {
                        RequestTabSelection(controller.TabModel);
                    }
                }
			}

			// Continue trying to find a controller
			AddDeviceToVMList(device);
		}

		/// <summary>
		/// Signaled when a device is detached from the desktop.
		/// </summary>
		/// <param name="device">Device.</param>
		private void DeviceDisconnectedEventHandler(IDevice device)
		{
			LogService.Logger.InfoFormat("DevicedisonnectedEventHandler.  Device: {0} Transport: {1}", device, device.DefaultTransport);

	    /*
	     * At the point of disconnect session is lost and we cannot access device
	     * DataPath: Could not retrieve session : source_path = , dest_path = (0x831B0081)
	     * Check for QNX
	     */
	    if (device.OsType == DeviceOsType.QNX)
	    {
		  ForgetDeviceExecute(device);
	    }
		}

		/// <summary>
		/// Transition events
		/// </summary>
		private void DeviceTransitionEventHandler(IDeviceTransitionEventData eventData)
		{
			// When a device changes instance, the selection moves to the new controller before the
			// old one is removed.
			DeviceViewContentController original = CurrentDeviceList.FirstOrDefault(controller => controller.Device == eventData.OriginalDevice);
			DeviceViewContentController newdevice = CurrentDeviceList.FirstOrDefault(controller => controller.Device == eventData.NewDevice);

			if (original != null && newdevice != null && original != newdevice)
			{
                Device originalInternalDevice = original.Device as Device;
                Device newInternalDevice = newdevice.Device as Device;
				LogService.Logger.InfoFormat("DeviceTransitionEventHandler. Remove original device controller as device has been transitioned from [{0}] to [{1}]",
                    (originalInternalDevice == null) ? String.Empty : originalInternalDevice.InternalDevice.Uid,
                    (newInternalDevice == null) ? String.Empty : newInternalDevice.InternalDevice.Uid);

				if (SelectedDeviceViewModel == original)
				{
					SelectedDeviceViewModel = newdevice;
				}

				RemoveDeviceFromVMList(eventData.OriginalDevice);
			}
		}

	    /// <summary>
		/// Controllers of the desktop and of all devices shown in the window.
		/// </summary>
		public ObservableCollection<DeviceViewContentController> CurrentDeviceList { get; private set; }

		/// <summary>
		/// Generates a copy of the CurrentDeviceList(VModels).
		/// </summary>
		/// <returns>A copy of CurrentDeviceList.</returns>
		private List<IDeviceViewModel> GenerateCurrentDeviceVMList()
		{
			List<IDeviceViewModel> returnVal = new List<IDeviceViewModel>();
			foreach (DeviceViewContentController controller in CurrentDeviceList)
			{
				returnVal.Add(controller);
			}
			return returnVal;
		}

		public DeviceViewContentController GetDeviceViewModel(IDevice device)
		{
			return CurrentDeviceList.Where(d =>
			{
				// A null device matches the desktop entry.
				return
					(device == null && d.Device == null) ||
					(device != null && device.Equals(d.Device));
			}
            ).FirstOrDefault();
        }

		public DeviceViewContentController GetDeviceViewModel(uint devicePin)
		{
			// PIN 0 selects the desktop entry, so a device whose PIN is still 0 cannot be found by
			// this overload.
			if (devicePin == 0)
			{
				return CurrentDeviceList.Where(d => d.Device == null).FirstOrDefault();
			}

			return CurrentDeviceList.Where(d => d.Device != null && d.Device.PIN == devicePin).FirstOrDefault();
		}

		internal void OnSelectedDeviceViewModelPropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			DeviceViewContentController target = sender as DeviceViewContentController;
			Validate.AssertNotNull(target);

			// Attached only to the selected controller. A new ContentView replaces the main
			// content.
			if (e.PropertyName.Equals("ContentView"))
			{
				UpdateSelectedDeviceView();
			}
		}


        /// <summary>
        /// Executes forget device commands
        /// </summary>
        /// <param name="device">Device being forgotten.</param>
        public void ForgetDeviceExecute(IDevice device)
        {
            // Switches away first, so the forgotten device's controller is not selected when it
            // leaves the list.
            SetCurrentViewToDesktopIfDeviceIsSelected(device);

            InternalCommands.ForgetDeviceCommand.Execute(device);
            InternalDeviceManager.ForgetDevice(device);

            ConfigurationService config = Resolver.Resolve<ConfigurationService>();
            // Drops the device's whole configuration section, including the wizard settings.
            config.ConfigurationManager.DeviceConfiguration.RemoveSection(device.PIN.ToString());
            config.SaveConfiguration();

            RemoveDeviceFromVMList(device);
        }

		/// <summary>
        /// Executes the ApplicationForgetDeviceCommand and adds a confirmation prompt to minimize the chances 
        /// of forgetting the device due to an accident.
		/// </summary>
		/// <param name="device">Device to be forgotten.</param>
    	internal void ApplicationForgetDeviceCommand(IDevice device)
		{
			IDesktopEmbeddedViewService hostService = DesktopApplication.Resolver.Resolve<IDesktopEmbeddedViewService>();
			// A device with queued work cannot be forgotten.
			if (device.WorkScheduler.IsWorkQueueBusy)
			{
				MessageDialogBox.ShowMessage(
					Resources.Language.DeviceInUseHeader,
					Resources.Language.DeviceInUseHeader,
					Resources.Language.DeviceInUseMessage,
					MessageBoxImage.Error,
					MessageBoxButton.OK);
				return;
			}

			MessageBoxResult result = MessageDialogBox.ShowMessage(String.Format(Resources.Language.ForgetDeviceHeader, device.FriendlyName),
				String.Format(Resources.Language.ForgetDeviceHeader, device.FriendlyName),
				Resources.Language.ForgetDevicePrompt,
				MessageBoxImage.Information, MessageBoxButton.OKCancel);

			if (result == MessageBoxResult.OK)
			{
				// Blacklist the device before device deletion
				try
				{
					var peerManagerCon = new PeerManager();
					IPeerManager2 pCon = peerManagerCon as IPeerManager2;
					if (pCon != null)
					{
						// Blacklisted before it is forgotten. A failure is logged, and the forget
						// still proceeds.
						pCon.BlacklistDevice(device.sPIN, true);
					}
				}
				catch (Exception e)
				{
					LogService.Logger.ErrorFormat("[BlacklistPeerDevice] failed. Error: {0}.", e);
				}

                ForgetDeviceExecute(device);
			}
            else
            {
                LogService.Logger.InfoFormat("[ForgetCurrentDevice] Forget device cancelled.");
            }
		}

		/// <summary>
		/// Adds the device to the collection
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2139:DoNotPassNonreadOnlyValueTypesByReference", MessageId = "CalneVio.Shell.ViewModel.ApplicationViewModel+InternalCommands.DeviceListUpdatedCommand.Execute(System.Object)",
												Justification = "Constructor must return List<IDeviceViewModel>.")]
		private void AddDeviceToVMList(IDevice device)
		{
			m_inAddDeviceToVMList = true;
			try
			{
				DeviceViewContentController controller = CurrentDeviceList.Where(d =>
				{
					// Matches by PIN or by the same instance. Two null devices match, which finds
					// the desktop entry.
					return
						(device != null && d.Device != null && device.PIN == d.Device.PIN) ||	// match by PIN
						(device == d.Device);																					// match by device instance directly
				}).FirstOrDefault();

				// The device is already in the collection
				if (controller != null)
				{
					// A device first seen with PIN 0 now reports a PIN. It leaves the unknown
					// list, and the device list is sent again.
					if (_unknownDeviceList.Contains(device) && device.PIN != 0 && device.OsType == DeviceOsType.Torrora)
					{
						LogService.Logger.InfoFormat("[AddDeviceToVMList] Removing unknown device, and re-sending device notification.");
						_unknownDeviceList.Remove(device);

						// Send a device list update.
						InternalCommands.DeviceListUpdatedCommand.Execute(this.GenerateCurrentDeviceVMList());

						if (_selectedDeviceViewModel.Device != null && _selectedDeviceViewModel.Device.Equals(device))
						{
							// Send the updated device status to the ui
							InternalCommands.SelectedDeviceChangedCommand.Execute(_selectedDeviceViewModel.Device);
						}
					}
					return;
				}

				// Create a new device from the IDevice
				InternalAddDevice(device);

				// Set the unknown device list for disconnect.
				if (device == null || device.OsType == DeviceOsType.Torrora)
				{
					// PIN 0 means the device has not yet sent its details. It is tracked so that a
					// later event with a PIN triggers a new list update.
					if (device.PIN == 0)
					{
						LogService.Logger.InfoFormat("[AddDeviceToVMList] Unknown device attached.");

						// Unknown device (e.g. a device that has a route to the desktop but has yet to inform GallaVia Link about the details) 
						_unknownDeviceList.Add(device);
					}

					// Send the list of devices
					InternalCommands.DeviceListUpdatedCommand.Execute(this.GenerateCurrentDeviceVMList());
				}
			}
			finally
			{
				m_inAddDeviceToVMList = false;
			}
		}

		/// <summary>
		/// Internal add device to allow us to bypass the check
		/// </summary>
		private void InternalAddDevice(IDevice device)
		{
			// Add device if not present
			DeviceViewContentController controller = new DeviceViewContentController(this, device, _deviceConnectionManager, CurrentDeviceList.Count);
			
            CurrentDeviceList.Add(controller);

            /* If the device is not a real physical device (i.e. a null redunancy device),
             * we add it as the desktop device.
             * if a physical device we add it as a device device. It may not be
             * connected at this moment, but it may later.
             */
		    if (null == device)
		    {
				_deviceNavigation.AddDesktop(controller);
				_statusBar.AddDesktop(controller);
		    }
			else
		    {
				_deviceNavigation.AddDevice(controller);
				_statusBar.AddDevice(controller);
		    }

			RegisterDeviceViewModelEvents(controller);

			// Newly added QNX or USB devices take focus.
			if (device.OsType == DeviceOsType.QNX || device.TransportSupported(TransportType.USB))
			{
				RequestTabSelection(controller.TabModel);
			}
		}

		void OnDeviceTabPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
		}

		void UnregisterDeviceViewModelEvents(DeviceViewContentController vm)
		{
			vm.TabModel.PropertyChanged -= OnDeviceTabPropertyChanged;
		}

		void RegisterDeviceViewModelEvents(DeviceViewContentController vm)
		{
			vm.TabModel.PropertyChanged += OnDeviceTabPropertyChanged;
		}

		/// <summary>
		/// Removes the device from the collection.
		/// </summary>
		/// <param name="device">Device to be removed.</param>
		[SuppressMessage("Microsoft.Security", "CA2139:DoNotPassNonreadOnlyValueTypesByReference", MessageId = "CalneVio.Shell.ViewModel.ApplicationViewModel+InternalCommands.DeviceListUpdatedCommand.Execute(System.Object)",
												Justification = "Constructor must return List<IDeviceViewModel>.")]
		private void RemoveDeviceFromVMList(IDevice device)
		{
			// Remove it.
			if (CurrentDeviceList.Any(x => ((x.Device != null) && device.Equals(x.Device))))
			{
				// Use dispatcher otherwise only UI controller!
				DeviceViewContentController deviceVM = CurrentDeviceList.First(x => ((x.Device != null) && device.Equals(x.Device)));
                // Unsubscribing and removal run later on the dispatcher, so right after this call
                // the controller may still be in the list. The desktop entry never matches.
                base.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.UnregisterDeviceViewModelEvents(deviceVM);
					this.CurrentDeviceList.Remove(deviceVM);
					_deviceNavigation.RemoveDesktopOrDevice(deviceVM);

					_statusBar.RemoveDesktopOrDevice(deviceVM);

					List<IDeviceViewModel> currentDeviceVMList = this.GenerateCurrentDeviceVMList();
					InternalCommands.DeviceListUpdatedCommand.Execute(currentDeviceVMList);
				}));

				
			}
		}


		#endregion

		#region IDesktopDeviceManager methods

		public object AcquireDesktopDeviceManagementControl()
		{
			LogService.Logger.InfoFormat("AcquireDeviceControlCommand Executed");

			// One holder at a time; a second acquire throws.
			if (_deviceManagementOverrideToken != null)
			{
				LogService.Logger.ErrorFormat("Device controller in invalid state.");
				throw new InvalidOperationException("Device Controller in invalid state");
			}

			// Automatic connection stays off until the holder releases control.
			_deviceConnectionManager.AutoConnectionEnabled = false;

			_deviceManagementOverrideToken = new object();
			return _deviceManagementOverrideToken;
		}

		public void ReleaseDesktopDeviceManagementControl(object token)
		{
			LogService.Logger.InfoFormat("ReleaseDeviceManagementControl Executed");

			// Only the token returned by AcquireDesktopDeviceManagementControl can release; null
			// or any other object throws.
			if (token == null || !token.Equals(_deviceManagementOverrideToken))
			{
				throw new InvalidOperationException("Invalid input");
			}

			_deviceConnectionManager.AutoConnectionEnabled = true;
			_deviceManagementOverrideToken = null;
		}


		public void RequestBrickedDeviceReconnection(IDevice device)
		{
			var dvm = GetDeviceViewModel(device);
			if (dvm == null)
			{
				LogService.Logger.Warn("Dropping request to reconnect brick device as device was not found");
				return;
			}

			dvm.RequestBrickedDeviceReconnection();
		}

		#endregion

		#region IApplicationGlobalState

        public IGlobalOperationUILock AcquireGlobalOperationUILock(IDevice device, bool checkAndShowBusyPrompt)
		{
			IGlobalOperationUILock lockToken;

			lock (_lock_globalUILock)
			{
				// Only one global lock at a time; a concurrent request gets null.
				if (_globalUILock != null)
				{
					// There is already an active lock
					return null;
				}

				// A work item shown in the status bar counts as busy. The prompt is shown
				// asynchronously, and the caller gets null.
				if (checkAndShowBusyPrompt && this.HasWorkItemRunningInStatusBar)
				{
					// there is a background operation running, notify the user with a dialog box and return early
					Application.Current.Dispatcher.BeginInvoke(new Action(
						() =>
						{
							MessageDialogBox.ShowMessage(String.Format(
								Resources.Language.GenericDeviceInUseDialog_Title, device.FriendlyName), // title
								String.Format(Resources.Language.GenericDeviceInUseDialog_Title, device.FriendlyName), // header
									Resources.Language.GenericDeviceInUseDialog_Body, // body
									MessageBoxImage.Information, // icon
									MessageBoxButton.OK);
						}));
					return null;
				}

				_globalUILock = new GlobalOperationUILock(this);
				OnPropertyChanged("GlobalUiLocked");
				
				lockToken = _globalUILock;
			}

			// If the selected device is not the current device, jump to the tab
			var vm = GetDeviceViewModel(device);
			if (vm != null)
			{
                Application.Current.Dispatcher.BeginInvoke(new Action(
					() =>
					{
						this.RequestTabSelection(vm.TabModel);
					}));
			}

			// Raised outside the lock, after the token is stored.
			Eventer.Raise(this, GlobalUiLockChanged);
            return lockToken;
		}

		private void ReleaseGlobalOperationUILock(IGlobalOperationUILock l)
		{
			lock (_lock_globalUILock)
				if (_globalUILock != l)
				{
					LogService.Logger.Error("Someone attempted to release a lock that wasn't the acquired lock");
					return;
				}
				else
				{
					_globalUILock = null;
				}

			OnPropertyChanged("GlobalUiLocked");
			Eventer.Raise(this, GlobalUiLockChanged);
		}

        public event EventHandler GlobalUiLockChanged;

		#endregion

		#region Creating Logs

		/// <summary>
		/// True while log creation is underway, else false.
		/// </summary>
		private bool _creatingLogs;

		/// <summary>
		/// Taken while log creation is checked and marked underway.
		/// </summary>
		private readonly object _creatingLogsLock = new object();

		/// <summary>
		/// True while log creation is underway, else false.  Will raise a CommandManager invalidation
		/// event if the value is changed to a new value.
		/// </summary>
		private bool CreatingLogs
		{
			get
			{
				return _creatingLogs;
			}

			set
			{
				if (_creatingLogs == value)
				{
					return;
				}

				_creatingLogs = value;
				// Requery must run on the UI thread. From another thread, Invoke waits until it is
				// done.
				if (Thread.CurrentThread == base.Dispatcher.Thread)
				{
					CommandManager.InvalidateRequerySuggested();
				}
				else
				{
					base.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate() { CommandManager.InvalidateRequerySuggested(); });
				}
			}
		}

		/// <summary>
		/// Used to determine if the Create Logs command can execute.
		/// </summary>
		/// <param name="parameter">Create Logs command parameter.</param>
		/// <returns>Whether the command can execute.</returns>
		private bool CreateLogsCanExecute(object parameter)
		{
			return !CreatingLogs;
		}

		/// <summary>
		/// Create Logs command.
		/// </summary>
		/// <param name="param">Create Logs command parameter.</param>
		private void CreateLogsExecute(object param)
		{
			// Kick this off asynchronously so that the command returns immediately.
			Task logsTask = new Task(
				delegate()
				{
					this.CreateDeviceAndDesktopLogs(param);
				});
			logsTask.Start();
		}

		/// <summary>
		/// Create Logs command.
		/// </summary>
		/// <param name="param">Create Logs command parameter.</param>
		private void CreateDeviceAndDesktopLogs(object param)
		{
			lock (_creatingLogsLock)
			{
				// Check and set under one lock, so only one run proceeds. CreateLogsCanExecute
				// also returns false meanwhile.
				if (CreatingLogs)
				{
					return;
				}
				this.CreatingLogs = true;
			}

			try
			{
				string deviceLogFileName = this.CreateAllDeviceLogs();

				// The name changes every second, so it is read once and the reporter and the
				// notification get the same file.
				string desktopLogZipFileName = IsLogReport() ? DesktopLogZipFileName : null;

				DesktopDiagnosticsReporter.LaunchDesktopDiagnosticReporter(false, desktopLogZipFileName, deviceLogFileName, null);

				if (IsLogReport())
				{
					INotifier notifier = this.Resolver.Resolve<INotifier>();
					notifier.Notify(new NotificationMessage
					{
						Target = null,
						Title = Resources.Language.GetLogOkTitle,
						Message = String.Format(Resources.Language.GetLogOk, Environment.NewLine + desktopLogZipFileName),
						Severity = NotificationSeverity.Informational,
					});
				}
			}
			finally
			{
				this.CreatingLogs = false;
			}
		}

		public static string DesktopLogZipFileName
		{
			get
			{
				// Each read yields a new timestamped name.
				return ConstantFolders.DesktopLogFileLocation + @"\BlackBerry_Link_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".zip";
			}
		}

		private static bool IsLogReport()
		{
			return !DesktopPolicyBase.InternalLogsEnabled;
		}

		private string CreateAllDeviceLogs()
		{
			StringBuilder sb = new StringBuilder();
			foreach (DeviceViewContentController viewModel in this.CurrentDeviceList)
			{
				// Only Torrora devices start log creation, but every controller is waited on
				// below.
				if (viewModel.Device != null && viewModel.Device.OsType == DeviceOsType.Torrora)
				{
					string deviceLogFileName = viewModel.CreateDeviceLogs();
					if (!String.IsNullOrWhiteSpace(deviceLogFileName))
					{
						sb.AppendLine(deviceLogFileName);
					}
				}
			}

			// All log creation starts before any wait, so devices produce their logs in parallel.
			foreach (DeviceViewContentController viewModel in this.CurrentDeviceList)
			{
				viewModel.WaitForDeviceLogs();
			}

			// One file name per line; empty when no device produced a log.
			return sb.ToString();
		}
		#endregion

	}
}
