/*
 * Reads one setting from the configuration manager that the container resolves, returning the
 * caller's default when the section or setting is missing.
 */
using Unity;

namespace CalneVio.Services.Configuration
{
    /// <summary>Reads one setting through the container's configuration manager.</summary>
    public static class SimpleConfiguration
    {
        public static T GetSetting<T>(IUnityContainer container, string sectionName, ConfigurationLevel level, string settingName, T defaultValue)
        {
            ConfigurationManager manager = container.Resolve<ConfigurationManager>();
            // Device level reads the device tree; every other level reads the user tree.
            ConfigurationSection parent = level == ConfigurationLevel.Device ? manager.DeviceConfiguration : manager.UserConfiguration;
            ConfigurationSection section = parent.GetSection(sectionName);
            ConfigurationSetting setting = section == null ? null : section.GetSetting(settingName);
            // A setting that exists but does not convert also yields defaultValue, through
            // GetValue.
            return setting == null ? defaultValue : setting.GetValue(defaultValue);
        }
    }
}
