/*
 * Parses an update XML file into _UpdateInfo records, each holding its files and each file's
 * Execute steps, and orders them for the caller. ParseUpgradeXML loads the document and, when
 * asked, drops updates that are not newer than the installed version. It then marks whether each
 * update serves the user's language, picks a description in that language, and sorts language
 * matches first and newer versions first within each group. Load failures and every kept or
 * skipped update are reported through LogLineAvailable, and nothing is logged when no one
 * subscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CalneVio.AutoUpdate.Common
{
    /// <summary>
    /// Reads the update XML:
    /// &lt;Updates&gt;&lt;Update GUID Name Version Bundle Billboard ReleaseNotesUrl Languages="1033 1036"&gt;
    /// &lt;Description LCID="1033"&gt;RTF&lt;/Description&gt;
    /// &lt;File RemotePath LocalName Folder&gt;&lt;Execute Path Params Install="true" Type="EXE|MSI|MSP"/&gt;&lt;/File&gt;
    /// &lt;/Update&gt;&lt;/Updates&gt;. An update without Languages serves every language.
    /// </summary>
    public class UpgradeXMLParser
    {
        public enum _UpdateType
        {
            EXE,
            MSI,
            MSP
        }

        public class _ExecuteAttr
        {
            public string Path = "";
            public string Params = "";
            /// <summary>
            /// Parsed as true when the Execute element has no Install attribute.
            /// </summary>
            public bool Install;
            public _UpdateType UpdateType;
        }

        public class _FileInfo
        {
            public string RemotePath;
            public string LocalName;
            public string Folder;
            public bool Downloaded;
            /// <summary>
            /// Holds one entry per Execute child, in document order, and stays empty when the File
            /// has none.
            /// </summary>
            public List<_ExecuteAttr> _ListExeAttr = new List<_ExecuteAttr>();
        }

        public class _UpdateInfo
        {
            public string GUID;
            public string Name;
            public string Version;
            public string Bundle;
            public string Billboard;
            public string ReleaseNotesUrl;
            public string FormattedDescription;
            /// <summary>
            /// True when the update has no Languages attribute or lists the user's LCID. This is
            /// the first sort key.
            /// </summary>
            public bool LanguageMatched;
            public bool Skipped;
            public List<_FileInfo> _ListInfo = new List<_FileInfo>();
        }

        public event Log LogLineAvailable;

        /// <summary>
        /// Reads the updates of the XML file into the list, those that match the language first, then the newest.
        /// </summary>
        /// <param name="path">the update XML file</param>
        /// <param name="updates">receives the updates</param>
        /// <param name="currentVersion">the installed version</param>
        /// <param name="language">the LCID of the user's language</param>
        /// <param name="newerOnly">leave out the updates that are not newer than the installed version</param>
        /// <returns>true when the list holds an update</returns>
        public bool ParseUpgradeXML(string path, List<_UpdateInfo> updates, string currentVersion, string language, bool newerOnly)
        {
            XDocument document;
            try
            {
                // Any load or XML error is logged and returns false, leaving the caller's list as
                // it was.
                document = XDocument.Load(path);
            }
            catch (Exception ex)
            {
                WriteLog("Cannot read the update XML " + path + ": " + ex.Message);
                return false;
            }

            // This is null when the installed version text doesn't parse. In that case newerOnly
            // keeps every update whose own version parses.
            Version installed = ParseVersion(currentVersion);
            // Only the direct Update children of the root are read, whatever the root element is
            // named.
            foreach (XElement update in document.Root.Elements("Update"))
            {
                // Missing attributes stay null.
                _UpdateInfo info = new _UpdateInfo
                {
                    GUID = (string)update.Attribute("GUID"),
                    Name = (string)update.Attribute("Name"),
                    Version = (string)update.Attribute("Version"),
                    Bundle = (string)update.Attribute("Bundle"),
                    Billboard = (string)update.Attribute("Billboard"),
                    ReleaseNotesUrl = (string)update.Attribute("ReleaseNotesUrl")
                };
                Version version = ParseVersion(info.Version);
                // With newerOnly and installed version 5.0.1, an update 5.0.1 is skipped and 5.1
                // is kept. An update whose Version is missing or doesn't parse is skipped whenever
                // newerOnly is set.
                if (newerOnly && (version == null || installed != null && version <= installed))
                {
                    WriteLog("Update " + info.Name + " " + info.Version + " is not newer than " + currentVersion);
                    continue;
                }

                string languages = (string)update.Attribute("Languages");
                // Languages="1033 1036" matches language "1036". The list is split on spaces,
                // commas or semicolons and compared as exact strings, so "01036" would not match.
                info.LanguageMatched = languages == null || languages.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Contains(language);
                // Prefers the Description whose LCID equals the language, otherwise takes the
                // first Description. With no Description at all, the result is an empty string.
                XElement description = update.Elements("Description").FirstOrDefault(d => (string)d.Attribute("LCID") == language)
                    ?? update.Elements("Description").FirstOrDefault();
                info.FormattedDescription = description == null ? "" : description.Value.Trim();

                foreach (XElement file in update.Elements("File"))
                {
                    // A missing Folder becomes empty, while RemotePath and LocalName stay null
                    // when absent.
                    _FileInfo fileInfo = new _FileInfo
                    {
                        RemotePath = (string)file.Attribute("RemotePath"),
                        LocalName = (string)file.Attribute("LocalName"),
                        Folder = (string)file.Attribute("Folder") ?? ""
                    };
                    foreach (XElement execute in file.Elements("Execute"))
                    {
                        // Missing Path or Params become empty, a missing Install becomes true and
                        // a missing Type becomes EXE. Type is matched case-insensitively, so "msi"
                        // gives MSI. An unrecognised Type makes Enum.Parse throw, and the
                        // exception leaves ParseUpgradeXML.
                        fileInfo._ListExeAttr.Add(new _ExecuteAttr
                        {
                            Path = (string)execute.Attribute("Path") ?? "",
                            Params = (string)execute.Attribute("Params") ?? "",
                            Install = (bool?)execute.Attribute("Install") ?? true,
                            UpdateType = (_UpdateType)Enum.Parse(typeof(_UpdateType), (string)execute.Attribute("Type") ?? "EXE", true)
                        });
                    }
                    info._ListInfo.Add(fileInfo);
                }
                WriteLog("Found update " + info.Name + " " + info.Version + " (" + info.GUID + ")");
                // Appends to the caller's list, which may already hold entries; the old and new
                // entries are sorted together below.
                updates.Add(info);
            }

            // b.CompareTo(a) puts LanguageMatched true before false. Within each group, comparing
            // b's version to a's puts newer first, so 2.1 comes before 2.0. A version that doesn't
            // parse becomes null and sorts last, because the default comparer ranks null below any
            // Version.
            updates.Sort((a, b) => a.LanguageMatched != b.LanguageMatched ? b.LanguageMatched.CompareTo(a.LanguageMatched)
                : Comparer<Version>.Default.Compare(ParseVersion(b.Version), ParseVersion(a.Version)));
            // Also true when the list already held entries and this file added none.
            return updates.Count > 0;
        }

        /// <summary>
        /// Returns null for null, empty or malformed text such as "1.x". A lone "5" also gives
        /// null, because Version needs at least a major and a minor part.
        /// </summary>
        private static Version ParseVersion(string text)
        {
            Version version;
            return System.Version.TryParse(text, out version) ? version : null;
        }

        /// <summary>
        /// Drops the line when LogLineAvailable has no subscriber.
        /// </summary>
        private void WriteLog(string line)
        {
            if (LogLineAvailable != null)
            {
                LogLineAvailable(line);
            }
        }
    }
}
