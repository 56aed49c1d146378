/*
 * A node of the configuration tree that holds child sections and settings in two dictionaries
 * keyed by name, each locked on its own. Readers get copies of the values, and Commit walks the
 * tree depth-first, committing a section's settings before its subsections.
 */
using System.Collections.Generic;
using System.Linq;

namespace CalneVio.Services.Configuration
{
    /// <summary>A named group of settings and sections.</summary>
    public class ConfigurationSection
    {
        private readonly Dictionary<string, ConfigurationSection> _sections = new Dictionary<string, ConfigurationSection>();
        private readonly Dictionary<string, ConfigurationSetting> _settings = new Dictionary<string, ConfigurationSetting>();

        internal ConfigurationSection(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public IEnumerable<ConfigurationSection> Sections
        {
            // A copy made under the lock, so callers may iterate while other threads add or remove
            // sections.
            get { lock (_sections) { return _sections.Values.ToList(); } }
        }

        public IEnumerable<ConfigurationSetting> Settings
        {
            get { lock (_settings) { return _settings.Values.ToList(); } }
        }

        public ConfigurationSection GetSection(string name)
        {
            lock (_sections)
            {
                ConfigurationSection section;
                // A missing name gives null instead of creating the section, unlike
                // GetOrAddSection.
                return _sections.TryGetValue(name, out section) ? section : null;
            }
        }

        public ConfigurationSetting GetSetting(string name)
        {
            lock (_settings)
            {
                ConfigurationSetting setting;
                return _settings.TryGetValue(name, out setting) ? setting : null;
            }
        }

        /// <summary>Removes the section and all it holds; false when there is none.</summary>
        public bool RemoveSection(string name)
        {
            lock (_sections)
            {
                return _sections.Remove(name);
            }
        }

        internal ConfigurationSection GetOrAddSection(string name)
        {
            lock (_sections)
            {
                ConfigurationSection section;
                if (!_sections.TryGetValue(name, out section))
                {
                    // Names use the dictionary's default ordinal, case-sensitive comparison; later
                    // calls with the same name return this same instance.
                    _sections[name] = section = new ConfigurationSection(name);
                }
                return section;
            }
        }

        internal ConfigurationSetting GetOrAddSetting(string name, string value)
        {
            lock (_settings)
            {
                ConfigurationSetting setting;
                if (!_settings.TryGetValue(name, out setting))
                {
                    // The value is used only when the setting is created; an existing setting
                    // keeps its value, and the one passed in is ignored.
                    _settings[name] = setting = new ConfigurationSetting(name, value);
                }
                return setting;
            }
        }

        internal void Commit()
        {
            // Iterates snapshots, so sections or settings added during the commit are not visited,
            // and one removed meanwhile is still committed.
            foreach (ConfigurationSetting setting in Settings)
            {
                setting.Commit();
            }
            foreach (ConfigurationSection section in Sections)
            {
                section.Commit();
            }
        }
    }
}
