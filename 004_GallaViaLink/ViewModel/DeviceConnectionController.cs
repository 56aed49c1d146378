using System;
using System.Collections.Specialized;
using System.Text;
using System.Windows;

using Microsoft.Practices.Prism.Events;
using Unity;

using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Services.GalraTro;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Shell.Interfaces;
using CalneVio.Shell.Resources;
using CalneVio.Shell.ViewModel.DeviceSwitchWizard;

namespace CalneVio.Shell.ViewModel 
{
  /// <summary>
  /// Handles the execution of device connect operations.
  /// </summary>
  public class DeviceConnectionController
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="deviceViewModel">
    /// Associated device's ViewModel.
    /// </param>
    /// <param name="connectionManager">
    /// Device connection manager.
    /// </param>
    public DeviceConnectionController(DeviceViewContentController deviceViewModel, IDeviceConnectionManager connectionManager)
    {
      // Handlers run on the UI thread. Every controller receives every device's events, so each
      // handler filters for its own device.
      IEventAggregator eventAggregator = App.Resolver.Resolve<IEventAggregator>();
      eventAggregator.GetEvent<DeviceConnectedEvent>().Subscribe(DeviceConnectedEventHandler, ThreadOption.UIThread);
      eventAggregator.GetEvent<DeviceDisconnectedEvent>().Subscribe(DeviceDisconnectedEventHandler, ThreadOption.UIThread);
      eventAggregator.GetEvent<DeviceInoperativeUpdateEvent>().Subscribe(DeviceInoperativeUpdateEventHandler, ThreadOption.UIThread);

      _deviceViewModel = deviceViewModel;
      _device = _deviceViewModel.Device;
      // Wraps the main manager so that auto connection also depends on this device's open dialogs
      // and on a local enable flag.
      _connectionManager = new InternalDeviceConnectionManager(deviceViewModel, connectionManager);
      _connectionManager.OnAutoConnectionEnabledUpdate += OnAutoConnectionEnabledChanged;
      _connectionErrorBlockView = null;
      _lockConnectionError = new object();  // For updating blocking error messages.

      // A connection is attempted as soon as the controller exists, subject to the same checks as
      // any later attempt.
      ConnectToDevice("Constructor");
    }

    /// <summary>
    /// Auto connection switch has changed.
    /// </summary>
    public void OnAutoConnectionEnabledChanged(object sender, EventArgs args)
    {
      if (! _connectionManager.AutoConnectionEnabled)
      {
        // Auto connect has been disabled, no action is required.
        return;
      }

      // Only an attached device that is not yet online is worth connecting to.
      if (!_device.IsAttached || _device.IsOnline)
      {
        // Nothing to do.
        return;
      }

      // Try connecting to the device. 
      ConnectToDevice("OnAutoConnectionEnabledChanged");
    }

    /// <summary>
    /// Handle request for connection retry on a bricked device.
    /// </summary>
    public void OnBrickedDeviceRetryConnectionRequested()
    {
      // Permit an automatic connection
      _connectionManager.Enable(true);

      // The local flag is now set, but the main manager or an open dialog can still keep auto
      // connection off.
      if (!_connectionManager.AutoConnectionEnabled)
      {
        // Auto connect has been disabled, no action is required.
        return;
      }

      if (!_device.IsAttached || _device.IsOnline)
      {
        // Nothing to do.
        return;
      }

      // Try connecting to the device. 
      ConnectToDevice("OnBrickedDeviceRetryConnectionRequested");
    }

    /// <summary>
    /// Is the platform version of a tablet device supported?
    /// </summary>
    public static bool IsPlaybookDeviceSupported(IDevice device)
    {
      if (device == null)
      {
        return false;
      }

      // Only tablets are checked, and any other form factor counts as supported. A tablet below
      // the minimal platform version is unsupported; an equal version passes.
      if (device.FormFactor == DeviceFormFactor.Tablet)
      {
        VersionInfo minimalPlatformVersion = new VersionInfo("2.1.0.1282", false);
        VersionInfo currentDevicePlatformVersion = new VersionInfo(device.PlatformVersion, false);
        if (minimalPlatformVersion.CompareTo(currentDevicePlatformVersion) > 0)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Has the new device wizard been run for the specified device?
    /// </summary>
    public static bool HasRunNewDeviceWizard(IDevice device)
    {
      if (device == null)
      {
        return false;
      }

      // If this is a legacy device, the new device wizard is never invoked.

      if (device.OsType == DeviceOsType.Legacy)
      {
        return true;
      }

      ConfigurationSetting hasRunNewDeviceWizard = null;
      ConfigurationManager configurationManager = App.Resolver.Resolve<ConfigurationManager>();
      // Per-device settings sit in a section keyed by the PIN. The flag is created as false when
      // missing, so a device never seen before has not run the wizard.
      ConfigurationSection deviceSection = configurationManager.LoadOrCreateConfigurationSection(configurationManager.DeviceConfiguration, device.PIN.ToString());
      ConfigurationSection deviceSettings = configurationManager.LoadOrCreateConfigurationSection(deviceSection, "NewDeviceWizard");
      hasRunNewDeviceWizard = configurationManager.LoadOrCreateConfigurationSetting<bool>(deviceSettings, "HasRunNewDeviceWizard", false);
      return (hasRunNewDeviceWizard.GetValue<bool>(false));
    }

    /// <summary>
    /// Should the device be forgotten when it disconnects?
    /// </summary>
    public static bool ForgetDeviceOnDisconnect(IDevice device)
    {
      if (device == null)
      {
        return false;
      }

      // If this is a legacy device, then we should always forget then upon device disconnect

      if (device.OsType == DeviceOsType.Legacy)
      {
        return true;
      }

      // Reads RemoveOnDisconnect from the same per-device NewDeviceWizard section. A missing
      // setting is created as false.
      ConfigurationManager configurationManager = App.Resolver.Resolve<ConfigurationManager>();
      ConfigurationSection deviceSection = configurationManager.LoadOrCreateConfigurationSection(configurationManager.DeviceConfiguration, device.PIN.ToString());
      ConfigurationSection newDeviceWizardSection = configurationManager.LoadOrCreateConfigurationSection(deviceSection, "NewDeviceWizard");
      ConfigurationSetting forgetDeviceOnDisconnectWizard = configurationManager.LoadOrCreateConfigurationSetting<bool>(newDeviceWizardSection, "RemoveOnDisconnect", false);
      return (forgetDeviceOnDisconnectWizard.GetValue<bool>(false));
    }

    /// <summary>
    /// Handle a Device Connected Event from the Event Notification Service.
    /// </summary>
    private void DeviceConnectedEventHandler(IDevice device)
    {
      // Only this controller's device is handled.
      if (device.Equals(_device) == false)
      {
        return;
      }
        
      // A fresh connection clears any blocking error left from an earlier attempt before
      // connecting again.
      if (_connectionErrorBlockView != null)
      {
        _connectionErrorBlockView.Dispose();
        _connectionErrorBlockView = null;
      }

      // Permit an automatic connection
      _connectionManager.Enable(true);

      LogService.Logger.InfoFormat("DeviceConnectedEventHandler.  Device: {0} Transport: {1}",
        _device, _device.DefaultTransport);

      ConnectToDevice("DeviceConnectedEventHandler");
    }
    
    /// <summary>
    /// Handle a Device Disconnected Event from the Event Notification Service.
    /// </summary>
    private void DeviceDisconnectedEventHandler(IDevice device)
    {
      // Update the blocking view message if required. 
      lock (_lockConnectionError)
      {
        // Disposal uses the same lock as DisplayBlockingConnectionError, so replacing and
        // disposing the blocking view never interleave.
        if (_connectionErrorBlockView != null && device.Equals(_device))
        {
          LogService.Logger.InfoFormat("DeviceDisconnectedEventHandler.  Device: {0} Disposing blocking connection error",
            _device);

          // Dispose of connection error indicator
          _connectionErrorBlockView.Dispose();
          _connectionErrorBlockView = null;
        }
      }

      if (device != _device)
      {
        return;
      }

      bool forgetDeviceOnDisconnect = ForgetDeviceOnDisconnect(device);
      bool hasRunNewDeviceWizard = HasRunNewDeviceWizard(device);

      // The device is kept when it is not marked to be forgotten and its wizard has run. Otherwise
      // it is forgotten, unless the service reports it as a peer.
      if (forgetDeviceOnDisconnect == false && hasRunNewDeviceWizard)
      {
        return;
      }

      GalraTroService service = DesktopApplication.Resolver.Resolve<IGalraTroService>() as GalraTroService;
      if (service.IsPeerDevice(_device.sPIN))
      {
        LogService.Logger.InfoFormat("New device wizard not completed. Device paired via BBID, retaining device.");
        return;
      }

      CaltaNoViewModel caltaNoViewModel = App.Resolver.Resolve<CaltaNoViewModel>();
      caltaNoViewModel.ForgetDeviceExecute(device);
    }

    /// <summary>
    /// Display an error message indicating that the current device is inoperative and how to rectify the
    /// associated problem. This error will block all user operations and will need to be rectified before
    /// even launching DM. 
    /// </summary>
    /// <param name="unblockFirst">Unblock any existing views first?</param>
    private void DisplayBlockingConnectionError(ApplicationWireframeContentViewModel content, bool unblockFirst = false)
    {
      // The lock serializes replacing the blocking view with the disposal in the disconnect
      // handler.
      lock (_lockConnectionError)
      {
        LogService.Logger.InfoFormat("DisplayBlockingConnectionError.  Device {0}", _device);

        // Sanity Check
        if (! _device.IsAttached)
        {
          LogService.Logger.InfoFormat("DisplayBlockingConnectionError.  Device {0} no longer connected", _device);
          return;
        }

        if (_connectionErrorBlockView != null)
        {
          // Already displaying a blocking View. Remove it.
          LogService.Logger.InfoFormat("DisplayBlockingConnectionError.  Device {0} currently displaying blocking view.", _device);
          _connectionErrorBlockView.Dispose();
          _connectionErrorBlockView = null;
        }

        // With unblockFirst, the device view's current block is lifted before a new session is
        // acquired.
        if (unblockFirst)
        {
          _deviceViewModel.UnblockView();
        }

        // Create a session
        _connectionErrorBlockView = _deviceViewModel.GetDeviceViewWireFrameControl();

        // Failure to acquire a session or to block is only logged, and no retry is made.
        if (_connectionErrorBlockView == null || !_connectionErrorBlockView.BlockView(content))
        {
          LogService.Logger.InfoFormat("DisplayBlockingConnectionError.  Device {0} Error occured. reason: {1}",
            _device, _connectionErrorBlockView == null ? "acquire" : "block");
        }
      } // END lock(_lockConnectionError)
    }

    /// <summary>
    /// Handle a Device Inoperative Update Event from the Event Notification Service.
    /// </summary>
    private void DeviceInoperativeUpdateEventHandler(IDevice device)
    {
      if (device.Equals(_device) == false)
      {
        return;
      }

      // Permit an automatic connection
      _connectionManager.Enable(true);

      ConnectToDevice("DeviceInoperativeUpdateEventHandler");
    }

    /// <summary>
    /// Display the NEW device wizard.
    /// </summary>
    public void LaunchNewDeviceWizard(IDevice device)
    {
      // One wizard runs per controller at a time. The field stays set until the wizard finishes.
      if (_newDeviceBlockingViewController != null)
      {
        // Already running New Device Wizard Don't queue again.
        LogService.Logger.InfoFormat("New Device Wizard is already scheduled for {0}", device);
        return;
      }

      LogService.Logger.InfoFormat("Invoking New Device Wizard for {0}", device);

      _newDeviceBlockingViewController = _deviceViewModel.GetDeviceViewWireFrameControl();

      // Without a session no wizard runs, and the field stays null so a later call can try again.
      if (_newDeviceBlockingViewController == null)
      {
        return;
      }

      // Theme this blocker as 'above everything'
      _newDeviceBlockingViewController.GlobalSplat = true;

      DeviceWizardLanderViewModel landingWizardViewModel;
      if (device.OsType == DeviceOsType.Legacy)
      {
        landingWizardViewModel = new LegacyDeviceLanderViewModel(device);

      }
      else
      {
        landingWizardViewModel = new NewDeviceLanderViewModel(_deviceViewModel);
      }

      // On finish a legacy device is forgotten, while any other device gets auto connection
      // enabled again. The session is then released so the wizard can run again.
      landingWizardViewModel.OnFinished += (object sender, EventArgs args) =>
      {
        // Remove the dialog
        if (device.OsType == DeviceOsType.Legacy)
        {
          CaltaNoViewModel mybbViewModel = App.Resolver.Resolve<CalneVio.Shell.ViewModel.CaltaNoViewModel>();
          mybbViewModel.ForgetDeviceExecute(_device);
        }
        else
        {
          _connectionManager.Enable(true);
        }


        if (_newDeviceBlockingViewController != null)
        {
          _newDeviceBlockingViewController.Dispose();
          _newDeviceBlockingViewController = null;
        }
      };

      // Block with contents.
      _newDeviceBlockingViewController.BlockView(landingWizardViewModel);
    }

    /// <summary>
    /// Generates a description of the device state for logging. 
    /// </summary>
    private string GetDeviceLogState(IDevice device)
    {
      if (device == null)
      {
        return "null";
      }

      return string.Format("Device: {0} Attached: {1} Inoperative: {2} State: {3} DefaultTransport: {4}",
        device, device.IsAttached, device.Inoperative, device.State, device.DefaultTransport);
    }

    /// <summary>
    /// Get device info.
    /// </summary>
    private static string GetDeviceInfoForLogging(IDevice device)
    {
      // Null properties are left out, and a null device yields an empty string.
      StringBuilder deviceInfo = new StringBuilder(string.Empty);

      if (device != null)
      {
        deviceInfo.Append(device);

        if (device.HardwareID != null)
        {
          deviceInfo.Append(" HardwareID:" + device.HardwareID);
        }

        if (device.ModelName != null)
        {
          deviceInfo.Append(" ModelName:" + device.ModelName);
        }

        if (device.PlatformVersion != null)
        {
          deviceInfo.Append(" PlatformVersion:" + device.PlatformVersion);
        }
      }

      return (deviceInfo.ToString());
    }

    /// <summary>
    /// Connects to the device.
    /// </summary>
    /// <param name="context">Context trace information</param>
    /// <remarks>
    /// This methods should be available for manually connecting a device.
    /// </remarks>
    public void ConnectToDevice(string context)
    {
      // Every call is logged with its context first, even when a check below stops it.
      LogService.Logger.InfoFormat("ConnectToDevice [{0}] {1}", context, GetDeviceInfoForLogging(_device));

      if (!_connectionManager.AutoConnectionEnabled)
      {
        // Auto connect has been disabled.
        LogService.Logger.InfoFormat("[ConnectToDevice] Automatic connections are currently disabled.");
        return;
      }

      if (_device.IsOnline)
      {
        // There's nothing to connect. The device is already online
        LogService.Logger.ErrorFormat("[ConnectToDevice [{0}] {1} device already connected.", context, GetDeviceLogState(_device));
        return;
      }

      if (! _device.IsAttached)
      {
        LogService.Logger.ErrorFormat("[ConnectToDevice [{0}] {1} Device not attached.", context, GetDeviceLogState(_device));
        return;
      }

      // Legacy devices get the wizard at once and still go on to the connection request below.
      if (_device.OsType == DeviceOsType.Legacy)
      {
        LaunchNewDeviceWizard(_device);
      }

      bool runNewDeviceWizard;
      // A bricked device skips the wizard even when the wizard has never run.
      runNewDeviceWizard = ! HasRunNewDeviceWizard(_device) && ! _device.IsBricked;

      // If the wizard will run then we *don't* want do an automatic *background* connection as this would generate "Transport"
      // dialog boxes.
      _connectionManager.Enable(false);

            // Passes false exactly when the wizard will run. The callback's work is posted to the
            // view's dispatcher before it touches view state.
            _device.RequestConnection(!runNewDeviceWizard, (device, dce) =>
      {
        _deviceViewModel.DispatcherActionBeginInvoke(() =>
        {
          // Update all device data
          _deviceViewModel.RefreshDevice();

          // A null error means success. On this path auto connection stays disabled, as set before
          // the request.
          if (dce == null)
          {
            // Successfully connected

            if (device.FormFactor == DeviceFormFactor.Tablet && IsPlaybookDeviceSupported(_device) == false)
            {
              // Flags the unsupported state, then shows a single OK button that forgets the
              // device.
              _deviceViewModel.CurrentDeviceState |= DeviceState.NotSupported;

              MessageBoxViewModel messageViewModel =
                new MessageBoxViewModel(MessageBoxType.ContentNearButtons, MessageBoxButton.OK, (sender, result) =>
                {
                  CaltaNoViewModel mybbViewModel = App.Resolver.Resolve<CalneVio.Shell.ViewModel.CaltaNoViewModel>();
                  mybbViewModel.ForgetDeviceExecute(_device);
                }, "ForgetDevice")
                {
                  HeaderText = Language.TabletNotSupportedHeader,
                  MessageText = Language.TabletNotSupportedMessage,
                };
              _deviceViewModel.ShowDialog(messageViewModel);
              return;
            }

            // Check to see if we need to display any messages.
            if (_device.IsComputerAccessDisallowed)
            {
              // Block everything with a computer access error. 
              DisplayBlockingConnectionError(
                new BlockedStateCommonViewModel(_device, new BlockedStateWarningAndExplanationViewModel(Language.ComputerAccessBlockedHeader, Language.ComputerAccessBlockedMessage)), unblockFirst: true);
              return;
            }
            else
            {
              // Check if we need to go through the new device wizard.
              if (runNewDeviceWizard == false)
              {
                return;
              }

              LaunchNewDeviceWizard(_device);
              return;
            }
          }

          // Cannot connect to device.
          LogService.Logger.Error(string.Format("RequestConnection failed. Device: {0}", _device), dce);

          // Whatever reason we have failed to connect, don't make automatic attempts to re-connect the
          // device.
          _connectionManager.Enable(false);

          // If the device is detached; 
          // then ignore the quiet service stop failure. We'll get a event (or if the device is removed we
          // just won't get one). 
          if (dce.ErrorCode == DeviceConnectionErrorCode.DmServiceStopFailure)
          {
            return;
          }

          // Don't display errors for devices that are no longer attached.
          if (!_device.IsAttached)
          {
            return;
          }

          // We could not connect to the device.

          // Setup Messages According to the current situation
          if (dce.ErrorCode == DeviceConnectionErrorCode.DeviceLocked)
          {
            LogService.Logger.ErrorFormat("[ConnectToDevice [{0}] {1} Device unlock required.", context, GetDeviceLogState(_device));
          }
          else if (dce.ErrorCode == DeviceConnectionErrorCode.PasswordRequired)
          {
            // Ask for the device password, and connect with it.
            _deviceViewModel.ToastPassword(true);
            // Modal prompt showing the attempts left. The retry happens only if a password was
            // entered and the device is still attached.
            var passwordPrompt = new CalneVio.Shell.Dialogs.PasswordPromptViewModel(_device, _device.PasswordAttemptsLeft, 0);
            bool? entered = new DesktopDialogWindow(passwordPrompt).ShowDialog();
            _deviceViewModel.ToastPassword(false);
            if (entered == true && _device.IsAttached)
            {
              _device.SetPassword(passwordPrompt.SecurePassword);
              _connectionManager.Enable(true);
              ConnectToDevice("Password Entered");
            }
          }
          else if (dce.ErrorCode == DeviceConnectionErrorCode.DeviceNotConfigured)
          {
            LogService.Logger.ErrorFormat("[ConnectToDevice [{0}] {1} Device setup required.", context, GetDeviceLogState(_device));
            // Display a blocking error for not-previously configured devices. 
            DisplayBlockingConnectionError(
              new BlockedStateCommonViewModel(_device, new BlockedStateWarningAndExplanationViewModel(Language.DeviceSetupRequiredHeader, Language.DeviceSetupRequiredMessage)));
          }
          else if (dce.ErrorCode == DeviceConnectionErrorCode.CharacteristicsUpdateRequired)
          {
            // After the characteristics update, an unknown device gets an information box; a known
            // device that is still attached is retried with auto connection enabled.
            DesktopEmbeddedResultViewModelBase<MessageBoxResult>.OnCompleteDelegate completeCallback =
              delegate(DesktopEmbeddedResultViewModelBase<MessageBoxResult> sender, MessageBoxResult? result)
              {
                if (_device.Characteristics.IsKnownDevice == false)
                {
                  MessageBoxViewModel messageViewModel =
                    new MessageBoxViewModel(MessageBoxType.ContentOnly, MessageBoxButton.OK, (s, r) =>
                    {
                    }, "DeviceUnknown")
                      {
                        HeaderText = Language.CurrentDeviceUnknownHeader,
                        MessageText = Language.CurrentDeviceUnknownMessage,
                      };
                  _deviceViewModel.ShowDialog(messageViewModel);
                }
                else
                {
                  // Don't retry when the device is no longer attached
                  if (_device.IsAttached == false)
                  {
                    return;
                  }

                  _connectionManager.Enable(true);
                  ConnectToDevice("Post Characteristics Update");
                }
              };

            // Creating this box starts the background update, and the box aborts itself when the
            // update completes.
            DeviceCharacteristicsUpdateViewModel updateMessageViewModel =
              new DeviceCharacteristicsUpdateViewModel(completeCallback);

            _deviceViewModel.ShowDialog(updateMessageViewModel);
          }
          else if (dce.ErrorCode == DeviceConnectionErrorCode.DeviceUnsupported)
          {
              // Display the update message box.
            UpdateMessageBoxViewModel updateMessageViewModel =
              new UpdateMessageBoxViewModel(MessageBoxType.ContentOnly,
                (sender, result) =>
                {
                  // Only the update button acts. It installs an available update, or otherwise
                  // tells the user that none is available.
                  if (result.HasValue && result.Value == UpdateMessageBoxResult.UpdateButton)
                  {
                    DeviceViewContentController deviceViewController = DesktopApplication.Resolver.Resolve<CalneVio.Shell.ViewModel.CaltaNoViewModel>().GetDeviceViewModel(null);
                    if (deviceViewController.DesktopAutoUpdate.UpdateAvailable)
                    {
                      // The install method will handle the EULA flow if needed.
                      deviceViewController.DesktopAutoUpdate.DesktopUpdateInstallCommand.Execute(false);
                    }
                    else
                    {
                      MessageDialogBox.ShowMessage(Language.BBLinkUpdateNotAvailable, Language.BBLinkUpdateNotAvailable,
                                                   Language.BBLinkUpdateNotAvailableDescription, MessageBoxImage.Asterisk, MessageBoxButton.OK);
                    }
                  }
                })
              {
                HeaderText = Language.CurrentDeviceNotSupportedHeader,
                MessageText = Language.CurrentDeviceNotSupportedMessage,
              };
            _deviceViewModel.ShowDialog(updateMessageViewModel);
          }
        });
      });
    }

    /// <summary>
    /// Implements IDeviceConnectionManager to manage the connection state of the device.
    /// </summary>
    private class InternalDeviceConnectionManager : IDeviceConnectionManager
    {
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="deviceViewModel">
      /// The associated device's ViewModel.
      /// </param>
      /// <param name="mainConnectionManager">
      /// The primary connection manager.
      /// </param>
      internal InternalDeviceConnectionManager(DeviceViewContentController deviceViewModel, IDeviceConnectionManager mainConnectionManager)
      {
        // Changes in the main manager and in this device's dialog collection are both raised
        // again, so listeners recheck AutoConnectionEnabled.
        _deviceViewModel = deviceViewModel;

        _mainConnectionManager = mainConnectionManager;
        _mainConnectionManager.OnAutoConnectionEnabledUpdate +=
          (object sender, EventArgs args) =>
            {
              Eventer.Raise(this, OnAutoConnectionEnabledUpdate);
            };

        _deviceViewModel.DialogCollection.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs args) =>
          {
            Eventer.Raise(this, OnAutoConnectionEnabledUpdate);
          };
      }

      /// <summary>
      /// Enables or disables automatic connections: basically if the dialog box collection contains more than 
      /// 0 items then don't re-connect in the background and invoke the new/unknown device dialog boxes.
      /// </summary>
      public bool AutoConnectionEnabled
      {
        // All three must hold: the main manager allows it, no dialog is open for this device, and
        // the local flag is set.
        get { return (_mainConnectionManager.AutoConnectionEnabled && 
          _deviceViewModel.DialogCollection.Count == 0 && _isEnabled); }
      }
      /// <summary>
      /// Starts enabled. ConnectToDevice clears it before each request, and the handlers and retry
      /// paths set it again.
      /// </summary>
      private bool _isEnabled = true; // Temporary override to allow auto connects during connect sequence.

      /// <summary>
      /// Enable or disable auto connects.
      /// </summary>
      public void Enable(bool enable)
      {
        // Raises the update on every call, even when the value is unchanged, and the controller's
        // handler may then start a connection attempt.
        _isEnabled = enable;
        Eventer.Raise(this, OnAutoConnectionEnabledUpdate);
      }

      /// <summary>
      /// An event that is fired upon updates to the automatic connection state.
      /// </summary>
      public event EventHandler OnAutoConnectionEnabledUpdate;

      private IDeviceConnectionManager _mainConnectionManager;
      private DeviceViewContentController _deviceViewModel;
    }

        private DeviceViewContentController _deviceViewModel = null;
    private IDevice _device = null;
    private InternalDeviceConnectionManager _connectionManager = null;

    /// <summary>
    /// View associated with blocking a device's content views.
    /// </summary>
    private IDeviceViewControlSession _connectionErrorBlockView;
    /// <summary>
    /// New Device Wizard associated blocking view.
    /// </summary>
    private IDeviceViewControlSession _newDeviceBlockingViewController;
    /// <summary>
    /// Guards _connectionErrorBlockView between the disconnect handler and
    /// DisplayBlockingConnectionError.
    /// </summary>
    private object _lockConnectionError;
  }
}
