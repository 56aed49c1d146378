/*
 * Gathers per-device data for the device switch wizard. One method returns the identifier and a
 * version snapshot. The other reads the last migration's backup file path from the device's
 * BackupRestore configuration section, filed under its PIN. That lookup creates missing sections
 * and the setting on demand, and reads the value with a null default.
 */
using Torrora.Common.Utilities;
using CalneVio.Services.Device;
using Unity;
using CalneVio.Services.Configuration;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    static class DeviceSwitchWizardUtil
    {
        // Return device bbid and software version
        internal static DeviceInfo GetDeviceInfo(IDevice device)
        {
            string deviceBbid = null;
            string deviceSwVersion = null;

            // A failure reading the identifier is swallowed, leaving Bbid null; the version read
            // below is not guarded, so its exceptions reach the caller.
            try
            {
                deviceBbid = device.PersonalPerimeterBbid;
            }
            catch { }
            
            deviceSwVersion = device.PlatformVersion;
            
            // The raw version string, which may be null, goes to VersionInfo unchanged, so parsing
            // is left to that type.
            return new DeviceInfo() { Bbid = deviceBbid, SoftwareVersion = new VersionInfo(deviceSwVersion)};
        }

        // Get the backup file recorded for the last migration
        internal static string GetLastMigrationBackupFile(IDevice device)
        {
            // Get configuration service
            ConfigurationService configSvc = App.Resolver.Resolve<ConfigurationService>();

            // Get configuration manager
            ConfigurationManager configMgr = configSvc.ConfigurationManager;

            // Get device configuration
            var deviceConfig = configMgr.LoadOrCreateConfigurationSection(configMgr.DeviceConfiguration, device.PIN.ToString());

            // Get BackupRestore group
            var brGroup = configMgr.LoadOrCreateConfigurationSection(deviceConfig, "BackupRestore");

            // Get setting
            var lastMigrationBackupFile = configMgr.LoadOrCreateConfigurationSetting<string>(brGroup, "LastMigrationBackupFile", null);

            // Read setting
            return lastMigrationBackupFile.GetValue<string>(null);
        }
    }
}
