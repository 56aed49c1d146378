/*
 * Backs the landing screen for a new device, which offers to start the device-switch wizard or to
 * continue without it. Both commands end in Finish, which records in the per-device configuration
 * that the new-device wizard has run and saves the configuration. With finalize true, Finish also
 * finalizes and saves the initial settings, applies mutual authentication from the sync option,
 * raises OnFinished and executes SelectedDeviceChangedCommand. Starting the wizard calls
 * Finish(false) first and calls Finish(true) again once the wizard's OnFinished fires.
 */
using System.Windows;
using System.Windows.Input;
using Unity;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Shell.Resources;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    internal class NewDeviceLanderViewModel : DeviceWizardLanderViewModel
    {
        #region private variables

        readonly DeviceViewContentController _deviceVm;

        #endregion

        #region public properties

        public DeviceInitialSettingViewModel DeviceInitialSettingContent { get; private set; }

        /// <summary>
        /// True only for a non-null device whose form factor is Tablet.
        /// </summary>
        public bool ShowSwitchDevices { get; private set; }

        public ICommand StartWizardCommand { get; private set; }

        public ICommand ContinueWithoutWizardCommand { get; private set; }

        #endregion

        #region ctor

        private void InitializeCommands()
        {
            this.ContinueWithoutWizardCommand = new CommandBase(
                (p) =>
                {
                    this.Finish(true);
                });

            // Can execute only once the device's handshake is complete; a device without USB
            // support or with backup and restore disallowed makes the command return silently.
            this.StartWizardCommand = new CommandBase(
                (p) =>
                {
                    if (!_deviceVm.Device.TransportSupported(TransportType.USB))
                    {
                        return;
                    }

                    if (_deviceVm.Device.IsBackupRestoreDisallowed)
                    {
                        return;
                    }

                    // Runs before the wizard starts, so the has-run flag is already stored even if
                    // the wizard is abandoned.
                    this.Finish(false);

                    //Save the UI settings
                    DeviceInitialSettingContent.SaveSettings();

                    DeviceSwitchWizardViewModel dsw = new DeviceSwitchWizardViewModel(DeviceSwitchWizardViewModel.WizardSubType.ManualDeviceSwitch);
                    dsw.Initialize(null, _deviceVm.Device);
                    // Hooked before LaunchWizard so that the wizard's completion always runs the
                    // finalizing Finish(true).
                    dsw.OnFinished +=
                        (s, e) =>
                        {
                            this.Finish(true);
                        };
                    dsw.LaunchWizard();
                }, 
                (a) =>
                {
                    return (_deviceVm.Device.State == CalneVio.Services.Device.DeviceState.HandshakeComplete);
                });
        }

        public NewDeviceLanderViewModel(DeviceViewContentController deviceVm)
        {
            this._deviceVm = deviceVm;
            this.DeviceInitialSettingContent = new DeviceInitialSettingViewModel(deviceVm.Device);

            this.ShowSwitchDevices = (deviceVm.Device != null &&
                                     deviceVm.Device.FormFactor == DeviceFormFactor.Tablet);

            InitializeCommands();
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Walks DeviceConfiguration to a section named by the device PIN, then to NewDeviceWizard,
        /// then to the HasRunNewDeviceWizard setting (default false), creating any part that is
        /// missing. It then sets the setting to true, commits it and saves; this happens on every
        /// call, so the wizard path writes it twice.
        /// </summary>
        private void Finish(bool finalize)
        {           
            var configurationManager = App.Resolver.Resolve<ConfigurationManager>();

            var currentDevice =
                configurationManager.LoadOrCreateConfigurationSection(
                    configurationManager.DeviceConfiguration,
                    _deviceVm.Device.PIN.ToString());

            var wizardConfig =
                configurationManager.LoadOrCreateConfigurationSection(
                    currentDevice, "NewDeviceWizard");

            var hasRunNewDeviceWizardConfig =
                configurationManager.LoadOrCreateConfigurationSetting(
                    wizardConfig, "HasRunNewDeviceWizard", false);

            hasRunNewDeviceWizardConfig.SetValue(true);
            hasRunNewDeviceWizardConfig.Commit();

            var configService = App.Resolver.Resolve<ConfigurationService>();
            configService.SaveConfiguration();

            if (finalize)
            {
                // FinalizeSettings runs before SaveSettings, so what gets saved includes whatever
                // the finalize step changed.
                DeviceInitialSettingContent.FinalizeSettings();
                DeviceInitialSettingContent.SaveSettings();

                _deviceVm.Device.EnableMutualAuthentication(this.DeviceInitialSettingContent.IsSyncOptionChecked);

                // Raise newpairing finished event
                Eventer.Raise(this, OnFinished);

                CalneVio.Common.Commands.InternalCommands.SelectedDeviceChangedCommand.Execute(_deviceVm.Device);
            }
        }

        #endregion

    }
}
