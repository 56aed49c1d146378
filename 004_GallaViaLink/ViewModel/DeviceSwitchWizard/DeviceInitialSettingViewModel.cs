namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
   using System;
   using System.ComponentModel;
   using System.Globalization;
   using Unity;
   using CalneVio.Common;
   using CalneVio.Common.Commands;
   using CalneVio.Common.ViewModel;
   using CalneVio.Services.GalraTro;
   using CalneVio.Services.Configuration;
   using CalneVio.Services.Device;
   using CalneVio.Shell.Model;

   /// <summary>
   /// View Model for device name card
   /// </summary>
   public class DeviceInitialSettingViewModel : ApplicationContentViewModel, IDataErrorInfo
   {
      #region Fields

      private readonly CalneVio.Services.GalraTro.IGalraTroService _bbidService;

      #endregion

      #region Properties

      /// <summary>
      /// Gets and sets the device name
      /// </summary>
      public string DeviceName
      {
         get
         {
            return _deviceName;
         }
         set
         {
            _deviceName = value;

            // The name is validated trimmed, because SaveSettings stores the trimmed form.
            var result = DisplayNameValidation.ValidateDeviceDisplayName(_deviceName.Trim(), false);
            // A null message marks the name valid through DeviceNameValidationError's setter.
            this.DeviceNameValidationError = (result != null ? result.UIMessage : null);
         }
      }
      private string _deviceName;

      /// <summary>
      /// Gets whether the device name is valid
      /// </summary>
      public bool IsDeviceNameValid
      {
         get
         {
            return _isDeviceNameValid;
         }
         protected set
         {
            _isDeviceNameValid = value;
            OnPropertyChanged("IsDeviceNameValid");
            // AreSettingsValid has no setter and depends only on this flag, so its change is
            // announced here.
            OnPropertyChanged("AreSettingsValid");
         }
      }
      private bool _isDeviceNameValid;

      /// <summary>
      /// Gets and sets the device name validation error message
      /// </summary>
      public string DeviceNameValidationError
      {
         get
         {
            return _deviceNameValidationError;
         }
         set
         {
            _deviceNameValidationError = value;
            // Validity is derived from the message: null or empty means valid.
            this.IsDeviceNameValid = string.IsNullOrEmpty(_deviceNameValidationError);
            OnPropertyChanged("DeviceNameValidationError");
         }
      }
      private string _deviceNameValidationError;

      /// <summary>
      /// Are the settings currently valid
      /// </summary>
      /// <remarks>
      /// If this returns true the calling wizard may move on to the next page
      /// </remarks>
      public bool AreSettingsValid
      {
         get
         {
            return this.IsDeviceNameValid;
         }
      }

      /// <summary>
      /// Gets and sets whether the Auto-Import Camera Images
      /// </summary>
      public bool AutoImportCameraEnabled
      {
         get
         {
            return _autoImportCameraEnabled;
         }
         set
         {
            _autoImportCameraEnabled = value;
            OnPropertyChanged("AutoImportCameraEnabled");
         }
      }
      private bool _autoImportCameraEnabled;

      public bool IsSyncOptionChecked
      {
         get
         {
            return _isSyncOptionChecked;
         }
         set
         {
            _isSyncOptionChecked = value;
            OnPropertyChanged("IsSyncOptionChecked");
         }
      }
      private bool _isSyncOptionChecked;

      /// <summary>
      /// Gets and sets the sync status option control enabled state
      /// </summary>
      public bool IsSyncOptionEnabled
      {
         get
         {
            return _isSyncOptionEnabled;
         }
         set
         {
            _isSyncOptionEnabled = value;
            OnPropertyChanged("IsSyncOptionEnabled");
         }
      }
      private bool _isSyncOptionEnabled = true;

      /// <summary>
      /// Commits the settings
      /// </summary>
      public void SaveSettings()
      {
         // Only the name is applied here, and only for a valid name on a set device. Sync choices
         // are applied by FinalizeSettings.
         if ((this.Device != null) && (this.IsDeviceNameValid))
         {
            /* Update device friendly name */
            this.Device.FriendlyName = this.DeviceName.Trim();
            this.Device.FriendlyNameChangedCommand.Execute(null);

            // Now the settings are in the FinalizeSettings
            // It's called from the wizard at the appropriate time and when not cancelled.
         }
      }

      #endregion

      #region Properties

      /// <summary>
      /// Gets or sets the currently selected device
      /// </summary>
      public IDevice Device
      {
         get
         {
            return _device;
         }
         protected set
         {
            _device = value;

            if (_device != null)
            {
               // Each new device replaces DeviceName with its corrected friendly name, which also
               // revalidates it.
               this.DeviceName = DisplayNameValidation.CorrectDeviceDisplayName(_device.FriendlyName, _device.FriendlyName);
            }

            // The sync restrictions depend on _device, so they are recomputed on every device
            // change.
            this.UpdateBBIDRestrictions();

            OnPropertyChanged("Device");
         }
      }
      private IDevice _device;

      public bool IsNewDevice
      {
         get { return _isNewDevice; }
         protected set
         {
            _isNewDevice = value;
            OnPropertyChanged("IsNewDevice");
         }
      }
      private bool _isNewDevice;

      #endregion

      #region Constructor

      /// <summary>
      /// DeviceInitialSettingViewModel
      /// </summary>
      public DeviceInitialSettingViewModel(IDevice device)
      {
         _bbidService = DesktopApplication.Resolver.Resolve<IGalraTroService>() as CalneVio.Services.GalraTro.GalraTroService;
         this.Device = device;

         this.IsNewDevice = false;

         // Only devices that support device switch consult HasRunNewDeviceWizard; every other
         // device stays not new. A new device starts with sync and camera import turned on.
         if (device != null && device.Capabilities.DeviceSwitchSupported)
         {
            /* Determine Load vs. New Flow */
            ConfigurationManager configMgr = App.Resolver.Resolve<ConfigurationManager>();
            ConfigurationSection deviceSection = configMgr.LoadOrCreateConfigurationSection(configMgr.DeviceConfiguration, device.PIN.ToString(CultureInfo.InvariantCulture));
            ConfigurationSection deviceWizardSection = configMgr.LoadOrCreateConfigurationSection(deviceSection, "NewDeviceWizard");
            ConfigurationSetting hasRunOnceSetting = configMgr.LoadOrCreateConfigurationSetting(deviceWizardSection, "HasRunNewDeviceWizard", false);
            // A device whose setting is absent or false has not been through the wizard, so it
            // counts as new.
            this.IsNewDevice = !hasRunOnceSetting.GetValue(false);

            if (this.IsNewDevice)
            {
               this.IsSyncOptionChecked = true;
               this.AutoImportCameraEnabled = true;
            }
         }

         // The handler holds only a weak reference, so the service's event does not keep this view
         // model alive. Once it is collected, the handler does nothing, but it stays subscribed.
         WeakReference weakThis = new WeakReference(this);
         _bbidService.OnPrincipalPeerDevicesChanged += delegate(object s, EventArgs e)
         {
            // Marshalled to the UI dispatcher because the handler changes bound properties.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
               DeviceInitialSettingViewModel tempThis = (DeviceInitialSettingViewModel)weakThis.Target;
               if (tempThis == null)
               {
                  return;
               }

               tempThis.UpdateBBIDRestrictions();
            }));
         };

         // Runs after the new-device defaults, so a peer restriction is applied last.
         this.UpdateBBIDRestrictions();
      }

      private void UpdateBBIDRestrictions()
      {
         try
         {
            IGalraTroPrincipal principal = _bbidService.CurrentPrincipal;
            if (principal == null || _device == null)
            {
               //If there are no principal then we don't need to turn off / lock out any sync choices.
               this.IsSyncOptionEnabled = true;
            }
            else
            {
               //If there is a principal but no peer devices then we don't need to turn off / lock out any sync choices.        
               this.IsSyncOptionEnabled = true;

               //We are under a peer device restriction
               bool isPeer = _bbidService.IsPeerDevice(_device.PIN.ToString("X"));
               // A peer device forces sync on and locks the choice. The peer lookup uses the PIN
               // in hexadecimal, not the decimal invariant form used for configuration keys.
               if (isPeer)
               {
                  this.IsSyncOptionEnabled = false;
                  this.IsSyncOptionChecked = true;
               }
               else
               {
                  this.IsSyncOptionEnabled = true;
               }
            }
         }
         catch (DeviceConnectionException)
         {
            //Asking about Device PIN can fail (i.e. Device Disconnect in between Principal check and Device check)
            //These aren't high-prio crashers, and should be transient as device re-attach
            this.IsSyncOptionEnabled = true;
         }
      }


      /// <summary>
      /// Commits the settings
      /// </summary>
      public void FinalizeSettings()
      {
         // The sync and camera choices are sent for every device. Remove-on-disconnect is written
         // only for devices that support device switch.
         InternalCommands.WizardSetSyncStatusData setSyncData = new InternalCommands.WizardSetSyncStatusData(Device, this.IsSyncOptionChecked, this.AutoImportCameraEnabled);;
         InternalCommands.WizardSetSyncStatusCommand.Execute(setSyncData);

         // not all devices support dss-specific properties
         if (_device != null && _device.Capabilities.DeviceSwitchSupported)
         {
            // turn off "remove on disconnect" when sync is on
            SetRemoveOnDisconnect(_device, !IsSyncOptionChecked);
         }
      }

      /// <summary>
      /// Returns the value from before the change. The setting is created as false if it is absent.
      /// </summary>
      public static bool SetRemoveOnDisconnect(IDevice device, bool value)
      {
         // retrieve the "remove on disconnect" setting
         ConfigurationManager configMgr = App.Resolver.Resolve<ConfigurationManager>();
         ConfigurationSection deviceSection = configMgr.LoadOrCreateConfigurationSection(configMgr.DeviceConfiguration, device.PIN.ToString(CultureInfo.InvariantCulture));
         ConfigurationSection deviceWizardSection = configMgr.LoadOrCreateConfigurationSection(deviceSection, "NewDeviceWizard");
         ConfigurationSetting removeOnDisconnectSetting = configMgr.LoadOrCreateConfigurationSetting(deviceWizardSection, "RemoveOnDisconnect", false);

         bool oldValue = removeOnDisconnectSetting.GetValue<Boolean>();

         // set the new value
         removeOnDisconnectSetting.SetValue(value);

         return oldValue;
      }

      #endregion

      #region IDataErrorInfo

      public string Error
      {
         // Always empty; per-property errors come from the indexer.
         get { return string.Empty; }
      }

      public string this[string name]
      {
         get
         {
            /* Validate Device Name */
            if (name == "DeviceName")
            {
               // Only DeviceName reports an error; any other name yields null.
               return this.DeviceNameValidationError;
            }

            return null;
         }
      }

      #endregion
   }
}
