/*
 * Saves the manager's user configuration tree to Configuration.xml in the given folder and reads
 * it back. SaveConfiguration walks the tree recursively with Save, writing each section's settings
 * and then its child sections. LoadConfiguration replays that shape with Load, creating sections
 * and settings that do not exist yet. Loaded values are committed at once, and only committed
 * values are written, so an uncommitted change is saved as the previous committed value.
 */
using System.IO;
using System.Xml.Linq;
using Torrora.Common.Filesystem;

namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// Loads and saves the user configuration as an XML file (Configuration.xml) in the given folder:
    /// &lt;Section Name&gt; elements holding &lt;Setting Name Value/&gt; and nested sections. Only committed values are saved.
    /// </summary>
    public class ConfigurationService
    {
        private const string FileName = "Configuration.xml";
        private readonly IFolderPath _folder;

        public ConfigurationService(ConfigurationManager configurationManager, IFolderPath folder)
        {
            ConfigurationManager = configurationManager;
            _folder = folder;
        }

        public ConfigurationManager ConfigurationManager { get; private set; }

        private string FilePath
        {
            get { return Path.Combine(_folder.NativePath, FileName); }
        }

        /// <summary>Reads the saved configuration into the manager; nothing when none was saved.</summary>
        public void LoadConfiguration()
        {
            // With no saved file the manager keeps the values it already holds.
            if (!File.Exists(FilePath))
            {
                return;
            }
            // The root element's own Name is not read; its children fill UserConfiguration
            // directly.
            Load(XDocument.Load(FilePath).Root, ConfigurationManager.UserConfiguration);
        }

        public void SaveConfiguration()
        {
            // The folder is created first because saving the document fails when the folder does
            // not exist.
            _folder.EnsureExists();
            XElement root = Save(ConfigurationManager.UserConfiguration);
            string temporary = FilePath + ".tmp";
            // The whole document is written to the temporary file before the real file is touched,
            // so a failure while writing it leaves the previous file as it was.
            new XDocument(root).Save(temporary);
            File.Copy(temporary, FilePath, true);
            File.Delete(temporary);
        }

        private static void Load(XElement element, ConfigurationSection section)
        {
            foreach (XElement setting in element.Elements("Setting"))
            {
                // Both calls get the file's value, so an existing setting also ends up with it
                // committed. A missing Value attribute reads as null, which restores a setting
                // that was saved without one.
                ConfigurationSetting loaded = section.GetOrAddSetting((string)setting.Attribute("Name"), (string)setting.Attribute("Value"));
                loaded.SetValue((string)setting.Attribute("Value"));
                loaded.Commit();
            }
            foreach (XElement child in element.Elements("Section"))
            {
                Load(child, section.GetOrAddSection((string)child.Attribute("Name")));
            }
        }

        private static XElement Save(ConfigurationSection section)
        {
            XElement element = new XElement("Section", new XAttribute("Name", section.Name));
            foreach (ConfigurationSetting setting in section.Settings)
            {
                XElement saved = new XElement("Setting", new XAttribute("Name", setting.Name));
                // A null committed value writes no Value attribute, and Load turns that back into
                // null.
                if (setting.OriginalValue != null)
                {
                    saved.Add(new XAttribute("Value", setting.OriginalValue));
                }
                element.Add(saved);
            }
            foreach (ConfigurationSection child in section.Sections)
            {
                element.Add(Save(child));
            }
            return element;
        }
    }
}
