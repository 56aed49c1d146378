/*
 * Edits the launch agent's XML list using this running program's path. AddApp loads the file, or
 * starts a new LaunchAgent root, drops entries with the same path and elevation, appends a new one
 * and saves. RemoveApp does the same removal without adding. Entries match on path, ignoring case,
 * and on the Elevated flag, so elevated and non-elevated entries for one program are kept apart.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CalneVio.Services.Native.LaunchAgent
{
    /// <summary>
    /// The launch agent's list of programs to start when a device connects: an XML file of
    /// &lt;App Path Elevated/&gt; entries that the agent reads.
    /// </summary>
    public static class LaunchAgent
    {
        /// <summary>Adds this program to the list.</summary>
        public static void AddApp(string configFile, bool elevated, bool minimized)
        {
            XDocument document = Load(configFile);
            string path = Process.GetCurrentProcess().MainModule.FileName;
            // Removing matches first keeps one entry per path and elevation, so adding again
            // replaces Arguments instead of duplicating the entry.
            document.Root.Elements("App").Where(e => Matches(e, path, elevated)).Remove();
            document.Root.Add(new XElement("App", new XAttribute("Path", path), new XAttribute("Elevated", elevated), new XAttribute("Arguments", minimized ? "/minimize" : "")));
            Save(document, configFile);
        }

        /// <summary>Removes this program from the list.</summary>
        public static void RemoveApp(string configFile, bool elevated)
        {
            // When the file is missing there is nothing to remove, and no file is created.
            if (!File.Exists(configFile))
            {
                return;
            }
            XDocument document = Load(configFile);
            string path = Process.GetCurrentProcess().MainModule.FileName;
            document.Root.Elements("App").Where(e => Matches(e, path, elevated)).Remove();
            Save(document, configFile);
        }

        private static bool Matches(XElement app, string path, bool elevated)
        {
            // An entry without an Elevated attribute counts as not elevated, so it matches only
            // when elevated is false.
            return string.Equals((string)app.Attribute("Path"), path, System.StringComparison.OrdinalIgnoreCase) && ((bool?)app.Attribute("Elevated") ?? false) == elevated;
        }

        private static XDocument Load(string configFile)
        {
            return File.Exists(configFile) ? XDocument.Load(configFile) : new XDocument(new XElement("LaunchAgent"));
        }

        private static void Save(XDocument document, string configFile)
        {
            // The folder is created because XDocument.Save fails when it does not exist.
            Directory.CreateDirectory(Path.GetDirectoryName(configFile));
            document.Save(configFile);
        }
    }
}
