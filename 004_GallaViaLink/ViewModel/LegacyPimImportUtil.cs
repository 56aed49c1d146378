/*
 * Reads the date of a device's last PIM import from the configuration store, under a section keyed
 * by the device PIN with a PIMSync subsection. A missing setting is created with DateTime.MinValue
 * written as yyyy-MM-dd, and any value that does not parse in that format also reads back as
 * DateTime.MinValue, so callers can compare the year with 1.
 */
using System;
using System.Globalization;
using Unity;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
    public class LegacyPimImportUtil
    {
        /// <summary>
        /// Each level is loaded or created, so a plain read also creates the section and the
        /// setting; T is the setting's value type.
        /// </summary>
        private static ConfigurationSetting GetDeviceConfigurationSetting<T>(IDevice device, string sectionName, string valueName, T defaultValue)
        {
            var configurationService = App.Resolver.Resolve<ConfigurationService>();
            var configurationManager = configurationService.ConfigurationManager;

            var deviceConfigurationSection = configurationManager.LoadOrCreateConfigurationSection(
                                                                    configurationManager.DeviceConfiguration,
                                                                    device.PIN.ToString());

            var subConfigurationSection = configurationManager.LoadOrCreateConfigurationSection(deviceConfigurationSection, sectionName);
            return configurationManager.LoadOrCreateConfigurationSetting<T>(
                                        subConfigurationSection, valueName, defaultValue);
        }

        public static DateTime GetLastPimImport(IDevice device)
        {
            var setting = GetDeviceConfigurationSetting<string>(device, "PIMSync", "LastImportTime", DateTime.MinValue.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

            //load default
            DateTime lastPimImport;
            try
            {
                // Exact parse with the invariant culture; the stored default "0001-01-01" gives
                // DateTime.MinValue.
                lastPimImport =
                    DateTime.ParseExact(setting.GetValue<String>(""), "yyyy-MM-dd",
                                        CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // Any parse failure is treated as no import recorded.
                lastPimImport = DateTime.MinValue;
            }

            return lastPimImport;
        }

    }
}
