namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// The configuration: the user's sections and settings, with one section a device (by PIN) under "Device".
    /// </summary>
    public class ConfigurationManager
    {
        public ConfigurationManager()
        {
            UserConfiguration = new ConfigurationSection("User");
        }

        public ConfigurationSection UserConfiguration { get; private set; }

        /// <summary>The devices' sections, each named by the device's PIN.</summary>
        public ConfigurationSection DeviceConfiguration
        {
            get { return UserConfiguration.GetOrAddSection("Device"); }
        }

        public ConfigurationSection LoadOrCreateConfigurationSection(ConfigurationSection parent, string name)
        {
            return parent.GetOrAddSection(name);
        }

        /// <summary>The setting, created with the default value (committed) when it does not exist.</summary>
        public ConfigurationSetting LoadOrCreateConfigurationSetting<T>(ConfigurationSection section, string name, T defaultValue)
        {
            return section.GetOrAddSetting(name, ConfigurationSetting.ToText(defaultValue));
        }

        /// <summary>Commits the pending values of every setting.</summary>
        public void Commit()
        {
            UserConfiguration.Commit();
        }
    }
}
