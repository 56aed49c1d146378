/*
 * Keeps an in-memory map from remote file access category to a list of shared folder entries. The
 * map is loaded from an XML settings file in the constructor and written back only through
 * ApplyChanges. Every public method that reads or changes the map does so under ConfigLock, and
 * each change that alters it sets IsDirty so ApplyChanges knows a save is needed. Saving rebuilds
 * the SharedFolders element, passes the whole document XML to the remote access service through
 * the peer manager interop, and writes the file only if that call succeeds. Loading skips
 * unsupported categories, invalid paths and duplicate folders, and logs any exception instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Torrora.Common.Filesystem;
using CalneVio.Common.Constants;
using CalneVio.Services.Interfaces;
using Torrora.Common.Utilities.Events;
using Interop.PeerManagerLib;

namespace CalneVio.Shell.Services
{
    internal class RemoteAccessConfiguration : IRemoteFileAccessConfiguration
    {
        #region The Configuration File
        
        // XML "magic strings" for data storage
        private const string XmlTagRootName = "RemoteAccess";
        /// <summary>
        /// File layout: a RemoteAccess root with a version attribute, holding SharedFolders, which
        /// holds Category elements (name attribute), which hold Folder elements with path,
        /// readWriteAccess and hidden attributes.
        /// </summary>
        private const string XmlTagSharedFolders = "SharedFolders";
        private const string XmlTagFolderCategory = "Category";
        private const string XmlTagFolder = "Folder";
        private const string XmlAttrVersion = "version";
        private const string XmlAttrName = "name";
        private const string XmlAttrPath = "path";
        private const string XmlAttrReadWriteAccess = "readWriteAccess";
        private const string XmlAttrHidden = "hidden";
        /// <summary>
        /// Written onto the root on every save; LoadConfiguration never reads the version
        /// attribute, so a file with any other value loads the same way.
        /// </summary>
        private const string XmlValSupportedVersion = "1.0";

        // "Magic strings" for categories
        private const string CategoryName_DeviceBackup = ".backup";

        // Settings file location
        public static readonly IFolderPath DataFolderPath = ConstantFolders.ApplicationData.CombineWithFileName<IFolderPath>("RemoteAccess");
        /// <summary>
        /// The settings file is ClientSettings.xml inside a RemoteAccess folder under
        /// ConstantFolders.ApplicationData; SaveConfiguration creates that folder if it is missing.
        /// </summary>
        public static readonly IFilePath DataFilePath = DataFolderPath.CombineWithFileName<IFilePath>("ClientSettings.xml");

        #endregion
        
        // The lock for protecting the shared folder lists
        private object ConfigLock { get; set; }

        // Default contructor
        internal RemoteAccessConfiguration()
        {
            ConfigLock = new object(); // initialize lock object
            // The dictionary must exist before LoadConfiguration runs, because LoadFolderCategory
            // adds lists into it through GetSharedFolderList.
            SharedFoldersByCategory = new Dictionary<RemoteFileAccessCategory, List<RemoteSharedFolderProperties>>(); // initialize shared folder list
            // Runs without taking the lock, before the constructor returns; a missing or
            // unreadable file leaves the map empty or partly filled, and the failure is only
            // logged.
            LoadConfiguration(); // load the configuration settings from saved file
        }

        /// <summary>
        /// With createIfNotExist false this returns null for a category that has no entry; with
        /// true it inserts and returns an empty list. Within this class it is called only under
        /// ConfigLock or from the constructor's load.
        /// </summary>
        protected List<RemoteSharedFolderProperties> GetSharedFolderList(RemoteFileAccessCategory category, bool createIfNotExist)
        {
            List<RemoteSharedFolderProperties> sharedFolderList;
            if (!SharedFoldersByCategory.TryGetValue(category, out sharedFolderList))
            {
                if (createIfNotExist)
                {
                    sharedFolderList = new List<RemoteSharedFolderProperties>();
                    SharedFoldersByCategory.Add(category, sharedFolderList);
                }
            }
            return sharedFolderList;
        }

        #region IRemoteFileAccessConfiguration Members

        public IEnumerable<IFolderPath> GetSharedFolders(RemoteFileAccessCategory category)
        {
            lock (ConfigLock) // Protect concurent access
            {
                List<RemoteSharedFolderProperties> sharedFolderList = GetSharedFolderList(category, false);
                if (sharedFolderList != null)
                {
                    // ConvertAll builds a new list of paths, so callers can enumerate it after the
                    // lock is released. A category whose folders were all removed one by one still
                    // has an empty list and yields an empty sequence, not null.
                    return sharedFolderList.ConvertAll(
                        delegate(RemoteSharedFolderProperties folder) 
                        { 
                            return folder.FolderPath; 
                        });
                }
                // Null means the category was never added, or was dropped by RemoveSharedFolders.
                return null;
            }
        }

        public IEnumerable<RemoteSharedFolderProperties> GetSharedFoldersWithProperties(RemoteFileAccessCategory category)
        {
            lock (ConfigLock) // Protect concurent access
            {
                List<RemoteSharedFolderProperties> sharedFolderList = GetSharedFolderList(category, false);
                // Copies the list so callers can enumerate it outside the lock; the elements are
                // the same property objects held in the map.
                return sharedFolderList == null ? null : new List<RemoteSharedFolderProperties>(sharedFolderList);
            }
        }

        public bool AddSharedFolder(RemoteFileAccessCategory category, IFolderPath folderPath, bool readWriteAccess, bool hidden)
        {
            lock (ConfigLock) // Protect concurent access
            {
                // Validate parameters
                if (null == folderPath || folderPath.ValidatePath() != PathValidationResult.Success ||
                    !folderPath.IsFolderExists)
                {
                    // Rejected when the path is null, fails ValidatePath, or the folder does not
                    // exist on disk; the map is left unchanged and false is returned.
                    LogService.Logger.ErrorFormat("Failed to add invalid or non-existent shared folder: \"{0}\"",
                        folderPath != null ? folderPath.ToString() : string.Empty);
                    return false;
                }

                // Get/create the the shared folder list of the specified category
                List<RemoteSharedFolderProperties> sharedFolders = GetSharedFolderList(category, true);

                // Search the folder
                RemoteSharedFolderProperties existingSharedFolder = sharedFolders.Find(
                    folder =>
                    {
                        // Duplicates are detected with IFolderPath.Equals, so whatever that type
                        // counts as equal is treated as the same shared folder.
                        return folder.FolderPath.Equals(folderPath);
                    });
                // A folder that is already present keeps its position in the list; only its two
                // flags can change.
                if (null != existingSharedFolder)
                {
                    // The same folder path exists, update the access properties (if needed)
                    // So that we don't generate unnecessary dirty data
                    if (existingSharedFolder.ReadWriteAccess != readWriteAccess || existingSharedFolder.Hidden != hidden)
                    {
                        LogService.Logger.DebugFormat("Change shared folder. Category: {0}, Path: \"{1}\", ReadWriteAccess: {2}, Hidden: {3}",
                            Enum.GetName(typeof(RemoteFileAccessCategory), category), folderPath.ToString(), readWriteAccess, hidden);
                        // IsDirty is set only when a flag actually differs, so adding the same
                        // folder twice with the same flags does not force a save; true is returned
                        // either way.
                        existingSharedFolder.ReadWriteAccess = readWriteAccess;
                        existingSharedFolder.Hidden = hidden;
                        IsDirty = true;
                    }
                }
                else
                {
                    // Add new shared folder to the list
                    LogService.Logger.DebugFormat("Add shared folder. Category: {0}, Path: \"{1}\", ReadWriteAccess: {2}, Hidden: {3}",
                            Enum.GetName(typeof(RemoteFileAccessCategory), category), folderPath.ToString(), readWriteAccess, hidden);
                    // The list for the category was created just above if it did not exist, so
                    // validation failures never leave an empty category behind.
                    sharedFolders.Add(new RemoteSharedFolderProperties()
                        {
                            FolderPath = folderPath,
                            ReadWriteAccess = readWriteAccess,
                            Hidden = hidden
                        });
                    IsDirty = true;
                }

                return true;
            }
        }

        public bool AddSharedFolder(RemoteFileAccessCategory category, IFolderPath folderPath)
        {
            // Default flags: read/write access only for the Documents category, and never hidden.
            // For example, adding a path under Documents stores ReadWriteAccess true and Hidden
            // false; the same path under any other category gets false for both.
            return AddSharedFolder(category, folderPath, category == RemoteFileAccessCategory.Documents, false);
        }

        public bool AddSharedFolder(RemoteFileAccessCategory category, RemoteSharedFolderProperties folderProperties)
        {
            // Validate parameters
            if (null == folderProperties)
            {
                // Only the null check happens here, outside the lock; the path inside the
                // properties is validated by the locked overload.
                LogService.Logger.ErrorFormat("Failed to add shared folder. Invalid parameter");
                return false;
            }

            // Call method
            return AddSharedFolder(category, folderProperties.FolderPath, folderProperties.ReadWriteAccess, folderProperties.Hidden);
        }

        /// <summary>
        /// Returns false when the category has no list or the path is not in it, without changing
        /// IsDirty.
        /// </summary>
        public bool RemoveSharedFolder(RemoteFileAccessCategory category, IFolderPath folderPath)
        {
            lock (ConfigLock) // Protect concurent access
            {
                // Find the shared folder list of the specified category
                List<RemoteSharedFolderProperties> sharedFolders = GetSharedFolderList(category, false);
                if (null != sharedFolders)
                {
                    // Search the folder
                    RemoteSharedFolderProperties existingSharedFolder = sharedFolders.Find(
                        folder =>
                        {
                            return folder.FolderPath.Equals(folderPath);
                        });
                    if (null != existingSharedFolder)
                    {
                        // Remove the folder from the list
                        LogService.Logger.DebugFormat("Remove shared folder. Category: {0}. Path: \"{1}\"",
                            Enum.GetName(typeof(RemoteFileAccessCategory), category), folderPath.ToString());
                        // Removing the last folder leaves an empty list under the category;
                        // SaveSharedFolders skips empty lists, so that category disappears from
                        // the saved file.
                        sharedFolders.Remove(existingSharedFolder);
                        IsDirty = true;
                        return true;
                    }
                }
                return false;
            }
        }

        public bool RemoveSharedFolders(RemoteFileAccessCategory category)
        {
            lock (ConfigLock) // Protect concurent access
            {
                // Unlike RemoveSharedFolder, this drops the category key itself, so later
                // GetSharedFolders calls for it return null.
                if (SharedFoldersByCategory.ContainsKey(category))
                {
                    IsDirty = true;
                    // The key was just found under the same lock, so Remove returns true here.
                    return SharedFoldersByCategory.Remove(category);
                }
            }
            return false;
        }

        /// <summary>
        /// With no pending change this returns true without saving or notifying anyone.
        /// </summary>
        public bool ApplyChanges()
        {
            lock (ConfigLock) // Protect concurent access
            {
                if (IsDirty)
                {
                    // Notify configuration change to service if save succeeds
                    bool saveResult = SaveConfiguration();
                    // On failure IsDirty stays true, so the next ApplyChanges call tries the save
                    // again.
                    IsDirty = !saveResult;
                    if (saveResult)
                        this.Raise(ConfigurationChanged);
                    return saveResult;
                }
                return true;
            }
        }

        /// <summary>
        /// This event will be fired whenever the configuration has been saved
        /// </summary>
        public event EventHandler ConfigurationChanged;
        #endregion

        /// <summary>
        /// Set by every method that changes the map and cleared only by a successful save in
        /// ApplyChanges.
        /// </summary>
        private bool IsDirty { get; set; }

        private Dictionary<RemoteFileAccessCategory, List<RemoteSharedFolderProperties>> SharedFoldersByCategory
        {
            get;
            set;
        }

        #region Load/Save The Configuration File

        // Load the configuration file
        private void LoadConfiguration()
        {
            // A missing file loads nothing. Malformed XML or any other exception is caught and
            // logged, keeping whatever folders were added before it was thrown.
            try
            {
                if (DataFilePath.Exists)
                {
                    // Load document
                    XmlDocument xmlMasterDoc = new XmlDocument();
                    xmlMasterDoc.Load(DataFilePath.ToString());

                    // Get root element
                    XmlElement xmlElemRemoteAccess = xmlMasterDoc.DocumentElement; ;
                    // A root with a different name, or with no children, is ignored and the map
                    // stays empty.
                    if (xmlElemRemoteAccess.Name == XmlTagRootName && xmlElemRemoteAccess.HasChildNodes)
                    {
                        foreach (XmlElement xmlElemChildNode in xmlElemRemoteAccess.ChildNodes.OfType<XmlElement>())
                        {
                            if (null != xmlElemChildNode && xmlElemChildNode.Name == XmlTagSharedFolders)
                            {
                                // Every SharedFolders child is loaded, not just the first;
                                // duplicate paths across them are filtered out in
                                // LoadFolderCategory.
                                LoadSharedFolders(xmlElemChildNode);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Failed to load remote access configuration", ex);
            }
        }

        // Save the configuration file
        private bool SaveConfiguration()
        {
            // Steps in order: ensure the folder, load the existing file, fix the root, set the
            // version, reset SharedFolders, fill it, notify the service, then write the file. Any
            // exception is logged and false is returned.
            try
            {
                // Make sure the folder exists
                DataFolderPath.EnsureExists();

                XmlDocument xmlMasterDoc = new XmlDocument();
                // The existing file is loaded so that elements other than SharedFolders survive
                // the rewrite; if that file cannot be parsed, Load throws and the catch below
                // returns false.
                if (DataFilePath.Exists)
                {
                    // Load current document if exists
                    // This is necessary as to preserve the XML node content that
                    // not handled by this application
                    xmlMasterDoc.Load(DataFilePath.ToString());
                }

                // Get root element, or create one if it doesn't exist
                XmlElement xmlElemRemoteAccess = xmlMasterDoc.DocumentElement;
                if (null == xmlElemRemoteAccess)
                {
                    // With no existing file the document is empty, so a new root is created and
                    // appended.
                    xmlElemRemoteAccess = xmlMasterDoc.CreateElement(XmlTagRootName);
                    xmlMasterDoc.AppendChild(xmlElemRemoteAccess);
                }
                else if (xmlElemRemoteAccess.Name != XmlTagRootName)
                {
                    // Root element exists, but of incorrect name
                    // Delete the existing root element and create the new root element
                    xmlMasterDoc.RemoveChild(xmlElemRemoteAccess);
                    // A root with another name is removed together with all of its content before
                    // the new root is added.
                    xmlElemRemoteAccess = xmlMasterDoc.CreateElement(XmlTagRootName);
                    xmlMasterDoc.AppendChild(xmlElemRemoteAccess);
                }

                // Set the version attribute of the root element
                xmlElemRemoteAccess.SetAttribute(XmlAttrVersion, XmlValSupportedVersion);

                // SelectSingleNode with a bare name finds the first SharedFolders child of the
                // root; any further SharedFolders elements are left as they are. An existing one
                // has RemoveAll called on it, which clears its children and attributes before it
                // is refilled.
                XmlElement xmlElemSharedFolders = xmlElemRemoteAccess.SelectSingleNode(XmlTagSharedFolders) as XmlElement;
                if (null == xmlElemSharedFolders)
                {
                    // Add shared folders element
                    xmlElemSharedFolders = xmlMasterDoc.CreateElement(XmlTagSharedFolders);
                    xmlElemRemoteAccess.AppendChild(xmlElemSharedFolders);
                }
                else
                {
                    // Clean out existing data
                    xmlElemSharedFolders.RemoveAll();
                }

                // Create the shared folders
                SaveSharedFolders(xmlMasterDoc, xmlElemSharedFolders);

                // Notify the service we are going to change configuration
                if (!NotifiedServiceConfigurationChanged(xmlMasterDoc.InnerXml))
                {
                    // This returns before Save, so the file on disk keeps its previous content and
                    // ApplyChanges leaves IsDirty set.
                    LogService.Logger.Error("Failed to notify remote access configuration change");
                    return false;
                }

                // Save document
                xmlMasterDoc.Save(DataFilePath.ToString());
                // The service receives the document XML before it is written, so the service and
                // the file hold the same content after a successful save.
                return true;
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Failed to save remote access configuration", ex);
            }
            // Reached only when an exception was caught above.
            return false;
        }

        // Consume the shard folders XML element
        private void LoadSharedFolders(XmlElement xmlElemSharedFolders)
        {
            // Only Category children are read; any other element under SharedFolders is ignored.
            if (null != xmlElemSharedFolders && xmlElemSharedFolders.HasChildNodes)
            {
                foreach (XmlElement xmlElemFolderCategory in xmlElemSharedFolders.ChildNodes.OfType<XmlElement>())
                {
                    if (null != xmlElemFolderCategory && xmlElemFolderCategory.Name == XmlTagFolderCategory)
                    {
                        LoadFolderCategory(xmlElemFolderCategory);
                    }
                }
            }
        }

        // Consume the folder category XML element
        private void LoadFolderCategory(XmlElement xmlElemFolderCategory)
        {
            // A Category element with no child nodes is skipped without reading its name.
            if (null != xmlElemFolderCategory && xmlElemFolderCategory.HasChildNodes)
            {
                // Get category name
                string categoryName = xmlElemFolderCategory.GetAttribute(XmlAttrName);

                // Convert category name to RemoteFileAccessCategory
                RemoteFileAccessCategory category;
                if (!ConvertNameToCategory(categoryName, out category))
                {
                    // An unsupported name is logged twice, once in ConvertNameToCategory and once
                    // here, and all folders under that category are skipped.
                    LogService.Logger.ErrorFormat("Failed to load unsupported category: \"{0}\"", categoryName);
                    return;
                }

                // Load all the shared folders under the current category
                foreach (XmlElement xmlElemFolder in xmlElemFolderCategory.ChildNodes.OfType<XmlElement>())
                {
                    if (null != xmlElemFolder && xmlElemFolder.Name == XmlTagFolder)
                    {
                        // Get the read/write setting
                        string readWriteAccessSetting = xmlElemFolder.GetAttribute(XmlAttrReadWriteAccess);
                        // GetAttribute returns an empty string when the attribute is absent. The
                        // value "1", or "true" in any letter case, gives true; for example "TRUE"
                        // gives true, while "0", "yes" or a missing attribute give false.
                        bool readWriteAccess = !string.IsNullOrEmpty(readWriteAccessSetting) &&
                            (string.Compare(readWriteAccessSetting, "1") == 0 ||
                            string.Compare(readWriteAccessSetting, "true", true) == 0);

                        // Get the hidden attribute setting
                        string hiddenSetting = xmlElemFolder.GetAttribute(XmlAttrHidden);
                        bool hidden = !string.IsNullOrEmpty(hiddenSetting) &&
                            (string.Compare(hiddenSetting, "1") == 0 ||
                            string.Compare(hiddenSetting, "true", true) == 0);

                        // Get the folder path and convert it to a FolderPath object
                        string folderPathStr = xmlElemFolder.GetAttribute(XmlAttrPath);
                        // Surrounding whitespace is removed from the path, and an empty or missing
                        // path attribute skips the element without logging.
                        folderPathStr = folderPathStr.Trim();
                        if (!string.IsNullOrEmpty(folderPathStr))
                        {
                            FolderPath folderPath = new FolderPath(folderPathStr);
                            // Only ValidatePath is checked here, not whether the folder exists, so
                            // folders deleted since the last save still load, unlike in
                            // AddSharedFolder.
                            if (PathValidationResult.Success == folderPath.ValidatePath())
                            {
                                // Get/create the the shared folder list of the specified category
                                List<RemoteSharedFolderProperties> sharedFolders = GetSharedFolderList(category, true);

                                // Search the folder
                                RemoteSharedFolderProperties existingSharedFolder = sharedFolders.Find(
                                    folder =>
                                    {
                                        return folder.FolderPath.Equals(folderPath);
                                    });
                                // When the same path appears twice in one category, the first
                                // one's flags are kept and the later one is dropped without a log
                                // entry.
                                if (null == existingSharedFolder)
                                {
                                    sharedFolders.Add(new RemoteSharedFolderProperties()
                                        {
                                            FolderPath = folderPath,
                                            ReadWriteAccess = readWriteAccess,
                                            Hidden = hidden
                                        });
                                    LogService.Logger.DebugFormat("Load shared folder from settings. Category: {0}. Path: \"{1}\", ReadWriteAccess: {2}, Hidden: {3}",
                                        Enum.GetName(typeof(RemoteFileAccessCategory), category), folderPath.ToString(), readWriteAccess, hidden);
                                }
                            }
                            else
                            {
                                // A path that fails validation is logged and skipped; the rest of
                                // the category still loads.
                                LogService.Logger.ErrorFormat("Ignore invalid folder: \"{0}\"", folderPathStr);
                            }
                        }
                    }
                }
            }
        }

        // Create the shared folders data for saving
        private void SaveSharedFolders(XmlDocument xmlDoc, XmlElement xmlElemSharedFolders)
        {
            // Categories with a null or empty list are left out of the file, and category elements
            // follow the dictionary's enumeration order.
            if (null != xmlElemSharedFolders)
            {
                // Create the categories data
                foreach (KeyValuePair<RemoteFileAccessCategory, List<RemoteSharedFolderProperties>> items in SharedFoldersByCategory)
                {
                    // Only save the data with actual content
                    if (null != items.Value && items.Value.Count > 0)
                    {
                        // The element is created before the name check, but it is appended only
                        // when the category converts to a name, so an unsupported category leaves
                        // nothing behind.
                        XmlElement xmlElemFolderCategory = xmlDoc.CreateElement(XmlTagFolderCategory);
                        string categoryName;
                        if (ConvertCategoryToName(items.Key, out categoryName))
                        {
                            xmlElemFolderCategory.SetAttribute(XmlAttrName, categoryName);
                            xmlElemSharedFolders.AppendChild(xmlElemFolderCategory);
                            SaveFolderCategory(xmlDoc, xmlElemFolderCategory, items.Value);
                        }
                        else
                        {
                            LogService.Logger.Error("Ignore saving unsupported category");
                        }
                    }
                }
            }
        }

        // Save the folder categories in XML format
        private void SaveFolderCategory(XmlDocument xmlDoc, XmlElement xmlElemFolderCategory, List<RemoteSharedFolderProperties> sharedFolders)
        {
            if (null != xmlElemFolderCategory)
            {
                // Create folder element for each shared folder
                foreach (RemoteSharedFolderProperties sharedFolder in sharedFolders)
                {
                    XmlElement xmlElemFolder = xmlDoc.CreateElement(XmlTagFolder);
                    xmlElemFolder.SetAttribute(XmlAttrPath, sharedFolder.FolderPath.ToString());
                    // The flags are written as "1" or "0", which LoadFolderCategory reads back as
                    // true and false.
                    xmlElemFolder.SetAttribute(XmlAttrReadWriteAccess, sharedFolder.ReadWriteAccess ? "1" : "0");
                    xmlElemFolder.SetAttribute(XmlAttrHidden, sharedFolder.Hidden ? "1" : "0");
                    xmlElemFolderCategory.AppendChild(xmlElemFolder);
                }
            }
        }

        // Attempt to convert a SharedFolder.FolderCategory enum to its name
        private bool ConvertCategoryToName(RemoteFileAccessCategory category, out string categoryName)
        {
            categoryName = null;
            // DeviceBackup maps to ".backup"; every other value maps to its enum member name, for
            // example Documents becomes "Documents". A number with no matching member gives a null
            // name, and this returns false.
            switch (category)
            {
                case RemoteFileAccessCategory.DeviceBackup:
                    categoryName = CategoryName_DeviceBackup;
                    break;
                default:
                    categoryName = Enum.GetName(typeof(RemoteFileAccessCategory), category);
                    break;
            }
            return !string.IsNullOrEmpty(categoryName);
        }

        // Attempt to convert a SharedFolder.FolderCategory enum from its name string
        private bool ConvertNameToCategory(string categoryName, out RemoteFileAccessCategory category)
        {
            // Convert category name
            if (string.Compare(categoryName, CategoryName_DeviceBackup, false) == 0)
            {
                // Reached only when the name is exactly ".backup", case-sensitive. Other names go
                // to Enum.TryParse, which matches member names case-sensitively and also accepts
                // numeric text.
                category = RemoteFileAccessCategory.DeviceBackup;
                return true;
            }
            else if (Enum.TryParse(categoryName, out category))
            {
                return true;
            }

            // None of conversions work
            LogService.Logger.ErrorFormat("Failed to convert unsupported category: \"{0}\"", categoryName);
            // Failure leaves category set to the default value from TryParse; the caller checks
            // the return value and does not use it.
            return false;
        }

        #endregion
        
        #region Peer Manager

        // Attempt to notify remote access service that configuration is changed
        private bool NotifiedServiceConfigurationChanged(string configXml)
        {
            // Note: must not use dynamic linking to call interop library, or
            // remoting will throw version conflict exception when trying to
            // cast object to IWorkstationService
            try
            {
                // A new interop object is created for each notification. The declared interface
                // type is used here to match the note above about casting to IWorkstationService.
                IPeerManager peerManager =
                    new Interop.PeerManagerLib.PeerManager() as
                    IPeerManager;
                // The service is looked up through the peer manager indexer by its name string; a
                // null result means it is not available, and the save fails.
                IWorkstationService remoteAccessService = peerManager["torrora::remote_access"];
                if (null == remoteAccessService)
                {
                    LogService.Logger.Error("Failed to apply configuration to remote access service: remote service unavailable");
                    return false;
                }
                // The full document XML, including nodes preserved from the existing file, is
                // passed as one string.
                remoteAccessService.ApplyConfiguration(configXml);
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from creating or calling the interop objects are logged, and false is
                // returned, so the file is not written.
                LogService.Logger.Error("Failed to apply configuration to remote access service", ex);
            }
            return false;
        }

        #endregion        
    }
}
