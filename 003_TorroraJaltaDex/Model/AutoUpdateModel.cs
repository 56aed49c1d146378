using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Net.Cache;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Win32;
using Torrora.Common.Filesystem;
using CalneVio.AutoUpdate.Common;
using CalneVio.AutoUpdate.Properties;
using CalneVio.Common.Constants;

namespace CalneVio.AutoUpdate.Model {

    #region Class Description
    /// <summary>
    /// This class contains all methods needed to check, download and install updates.
    /// Call CheckForUpdates() to get a new update.  You MUST
    /// have subscribed to needed events for events like ErrorDownloadingUpdate, etc.
    /// </summary>
    #endregion
    public class AutoUpdateModel {

        // Where the update XML is, and the installed version, when the registry doesn't say.
        private const string DefaultUpdateXmlUrl = "https://updates.example/Desktop/Download/XML/LinkAutoUpdate.xml";
        private const string DefaultVersion = "1.0.0.1";

        public event UpdateAvailableDelegate UpdateAvailable;
        public event EventHandler UpdateNotAvailable;
        public event EventHandler ErrorGettingUpdate;
        public event EventHandler ErrorDownloadingUpdate;
        public event EventHandler ErrorInstallerRunning;
        public event EventHandler ErrorAnotherVersionInstalled;
        public event EventHandler ErrorDiskFull;
        public event EventHandler GetUpdateFiles;
        public event EventHandler StartInstall;

        public event DownloadCompleteDelegate DownloadComplete;
        public event InstallCompleteDelegate InstallComplete;
        public event DownloadProgressDelegate DownloadProgressChanged;
        public event InstallProgressDelegate InstallProgressChanged;

        private int _currentUpdateFile;
        private int _currentExecuteElement;
        private long _previousBytesDownloaded;
        private string _updateXmlRemotePath;
        private string _updateXmlLocalPath;
        private string _version;
        private string _language;
        private UpgradeXMLParser _upgradeXMLParser;
        private UpgradeXMLParser._UpdateInfo _updateInfo;
        private Process _installProcess;
        private WebClient _webClient;
        private WebProxy _webProxy;
        private Stopwatch _downloadTime;
        private DownloadProgress _downloadProgress;
        private MsiWrapper _msiWrapper;
        private bool _installationStalled;
        private AsyncCompletedEventArgs _asyncCompletedCapturedEvent;
        
        public AutoUpdater AutoUpdater { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public AutoUpdateModel() {
            ResetFields();

            _webClient = new WebClient();
            _webProxy = new WebProxy();
            // Default credentials let an authenticating proxy accept the request.
            _webProxy.UseDefaultCredentials = true;
            _webClient.Proxy = _webProxy;
            // NoCacheNoStore makes every check fetch the server's copy of the XML rather than a
            // cached one.
            _webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

            _msiWrapper = new MsiWrapper();
            _msiWrapper.SetInternalUI();
            _msiWrapper.InstallProgressChanged += OnInstallProgressChanged;

            _upgradeXMLParser = new UpgradeXMLParser();
            _upgradeXMLParser.LogLineAvailable += new Log(logLine => Logger.Log.Info(logLine));

            _updateXmlLocalPath = ConstantFolders.ApplicationData.Combine<IFilePath>("Update.xml").OriginalPath;
            // The culture LCID is passed to the parser as a decimal string to match the update's
            // languages.
            _language = System.Threading.Thread.CurrentThread.CurrentCulture.LCID.ToString();
            if (string.IsNullOrEmpty(_language)) {
                _language = "1033";
            }
        }

        /// <summary>
        /// Returns the update download information of the current update being processed
        /// </summary>
        /// <returns>The download information of the current update</returns>
        public UpdateDwonloadInfo GetUpdateDownloadInfo() {
            // The fields are copied into new objects, so callers get the data without the parser's
            // own types.
            UpdateDwonloadInfo dwInfo = new UpdateDwonloadInfo();
            dwInfo.GUID = _updateInfo.GUID;
            dwInfo.Description = _updateInfo.FormattedDescription;
            dwInfo.Version = _updateInfo.Version;
            List<UpdateFileInfo> updateFileInfoList = new List<UpdateFileInfo>();
            foreach (var item in _updateInfo._ListInfo) {
                UpdateFileInfo updateFileInfo = new UpdateFileInfo();
                updateFileInfo.Folder = item.Folder;
                updateFileInfo.LocalName = item.LocalName;
                updateFileInfo.RemotePath = item.RemotePath;
                updateFileInfoList.Add(updateFileInfo);
            }
            dwInfo.FileInfoList = updateFileInfoList;
            return dwInfo;
        }

        /// <summary>
        /// Gets the update xml file from the server and parses it if it exists.  This raises an
        /// update available or unavailable event.
        /// </summary>
        public void CheckForUpdates() {
            // Counters, progress and update info start fresh for every check.
            ResetFields();

            if (this.AutoUpdater != null) {
                this.AutoUpdater.UpdateLastCheckedTime();
            }

            // Check if Registry path exists first, or else, use default mechanism
            RegistryKey bbLinkRegkey = Registry.LocalMachine;
            // OpenSubKey opens read-only and returns null when the key is missing. The defaults
            // below cover a key that exists but lacks a value.
            bbLinkRegkey = bbLinkRegkey.OpenSubKey("Software\\Example Vendor\\Example Suite\\DesktopAutoUpdate");
          
            if (bbLinkRegkey != null) {
                _updateXmlRemotePath = bbLinkRegkey.GetValue("UpdateXMLURL", DefaultUpdateXmlUrl).ToString();
                _version = bbLinkRegkey.GetValue("Version", DefaultVersion).ToString();
                bbLinkRegkey.Close();
            } else {
                _updateXmlRemotePath = DefaultUpdateXmlUrl;
                _version = DefaultVersion;
                Logger.Log.Info("Using default XML remote path and version. ");
            }
            Logger.Log.InfoFormat("The XML remote path is: {0}. The version is: {1}", _updateXmlRemotePath, _version);

            // Subscribed on every check. It stays single because the handler removes itself on
            // completion, and ShowConnectionError removes it on a start failure.
            _webClient.DownloadFileCompleted += OnDownloadedUpdateXml;
            
            try {
                // The Uri constructor and DownloadFileAsync can throw before any transfer starts,
                // for example on a malformed path or while the client is busy. That is reported as
                // an XML connection error.
                _webClient.DownloadFileAsync(new Uri(_updateXmlRemotePath), _updateXmlLocalPath);
            } catch (Exception ex) {
                Logger.Log.Error("Error downloading update xml: " + ex.Message);
                ShowConnectionError(UpdateDownloadType.Xml);
            }
        }

        /// <summary>
        /// Writes a registry value that will allow this software to continue an
        /// install if the program starts.  It is only written when it is needed
        /// in CheckForUpdates in the OnDownloadedUpdateXML method.  Calling this
        /// method will mean that the installation will continue on next startup
        /// and that the update.xml and update files will not be removed until
        /// the install completes.
        /// </summary>
        public void CloseLater() {
            Logger.Log.InfoFormat("User chose to complete install later: {0} ({1})", _updateInfo.Name, _updateInfo.GUID);
            // If this write fails, the update will not be resumed on the next start.
            this.SetInProgressRegistryValue(true);
        }

        /// <summary>
        /// Sets an update in progress registry value.  This value will indicate
        /// to the AutoUpdateModel that an update is still in progress and needs
        /// to be continued the next time the program is started.  Be sure to reset
        /// this value to false after an update completes (or errors out).
        /// </summary>
        /// <param name="val">true if there is an update in progress;false otherwise</param>
        private void SetInProgressRegistryValue(bool val) {
            // Writing under HKLM needs administrator rights. A failure is only logged and the flag
            // is left unchanged.
            RegistryKey bbLinkRegkey = Registry.LocalMachine;
            try {
                bbLinkRegkey = bbLinkRegkey.CreateSubKey("Software\\Example Vendor\\Example Suite\\DesktopAutoUpdate");
                bbLinkRegkey.SetValue("UpdateInProgress", val);
                bbLinkRegkey.Close();
                Logger.Log.InfoFormat("Set update in progress registry value to {0}", val);
            } catch (Exception) {
                Logger.Log.Error("Could not change Registry value for update in progress.");
            } 
        }


        // Retrieves the number of bytes on disk that are available to the user. 
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool GetDiskFreeSpaceEx(string lpDirectoryName,
                                              out ulong lpFreeBytesAvailable,
                                              out ulong lpTotalNumberOfBytes,
                                              out ulong lpTotalNumberOfFreeBytes);

        /// <summary>
        /// Gets the free space in bytes on the system drive.
        /// </summary>
        /// <returns>The free space in bytes if the operation is successful; null otherwise</returns>
        private ulong? GetFreeDiskSpace() {
            ulong freeSpaceInBytes, totalFreeSpaceInBytes, totalSpaceInBytes;
            // UpdateFolderPath always ends with a backslash, so IndexOf finds one. The root is the
            // text before it, for example "C:".
            string rootFolder = UpdateFolderPath().Substring(0, UpdateFolderPath().IndexOf("\\"));
            // The first out value is the free space available to this user, which can be less than
            // the drive's total free space when quotas apply.
            if (GetDiskFreeSpaceEx(rootFolder, out freeSpaceInBytes, out totalSpaceInBytes, out totalFreeSpaceInBytes)) {
                return freeSpaceInBytes;
            }

            Logger.Log.Error("Error getting free disk space: " + rootFolder);
            return null;
        }

        /// <summary>
        /// General purpose web exception handler used for showing a generic error for connection errors.
        /// </summary>
        /// <param name="we">The web exception</param>
        /// <param name="dlType">The download type that failed</param>
        public void WebExceptionHandler(WebException we, UpdateDownloadType dlType) {
            Logger.Log.Error("WebException: " + we.Message);

            if (we.InnerException != null) {
                Exception inner = we.InnerException;
                // Only an inner exception of exactly type IOException is tested for a full disk.
                // Whether the disk is full is judged by free space, not by the exception.
                if (inner.GetType().Equals(typeof(IOException))) {
                    if (IsDiskFull()) {
                        Logger.Log.Error("Cannot continue downloading: the disk is full");
                        if (ErrorDiskFull != null) {
                            ErrorDiskFull(this, new EventArgs());
                        }
                        return;
                    } else {
                        ShowConnectionError(dlType);
                        return;
                    }
                }
            }
            // A WebException with a Success status and no IOException inner raises no event.
            if (we.Status != WebExceptionStatus.Success) {
                ShowConnectionError(dlType);
            }
        }

        /// <summary>
        /// Raises the appropriate error event depending on the download type.
        /// </summary>
        /// <param name="dlType">The download type that you want to show the error for,</param>
        private void ShowConnectionError(UpdateDownloadType dlType) {
            switch (dlType) {
                // None raises nothing.
                case UpdateDownloadType.None:
                    break;
                case UpdateDownloadType.UpdateFile:
                    Logger.Log.Error("Connection error while downloading the update file");
                    if (ErrorDownloadingUpdate != null) {
                        ErrorDownloadingUpdate(this, new EventArgs());
                    }
                    break;
                case UpdateDownloadType.Xml:
                    Logger.Log.Error("Connection error while downloading the update XML");
                    if (ErrorGettingUpdate != null) {
                        // The XML completion handler is detached before the error is raised, so a
                        // retry started from the error handler subscribes it only once.
                        _webClient.DownloadFileCompleted -= OnDownloadedUpdateXml;
                        ErrorGettingUpdate(this, new EventArgs());
                    }
                    break;
                case UpdateDownloadType.GetFileSize:
                    Logger.Log.Error("Connection error while getting update file size");
                    if (ErrorDownloadingUpdate != null) {
                        ErrorDownloadingUpdate(this, new EventArgs());
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Calculates required bytes to download and compares it with
        /// the available space in bytes on the system drive.
        /// </summary>
        /// <returns> Flag indicating if the disk is full</returns>
        private bool IsDiskFull() {
            // Only the bytes still to come are compared with free space, so files already on disk
            // do not count.
            ulong requiredBytes = (ulong)(_downloadProgress.BytesTotal - _downloadProgress.BytesDownloaded);
            try {
                // Comparing with a null ulong? is false, so free space that cannot be read counts
                // as not full.
                return requiredBytes > GetFreeDiskSpace();
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// This method is best to be used to just start the update silently.  It
        /// is assumed that someone else already called CheckForUpdates() so the
        /// update XML file is present, and this only need to download and install
        /// the request.
        /// </summary>
        public void DownloadUpdateSilently() {
            // This relies on an earlier CheckForUpdates having left the XML in the local path.
            // Unlike OnDownloadedUpdateXml, it does not require an install element.
            if (File.Exists(_updateXmlLocalPath)) {
                List<UpgradeXMLParser._UpdateInfo> updates = new List<UpgradeXMLParser._UpdateInfo>();

                RegistryKey regKey = Registry.LocalMachine;
                regKey = regKey.OpenSubKey("Software\\Example Vendor\\Example Suite\\DesktopAutoUpdate");
               
                if (regKey != null) {
                    _version = regKey.GetValue("Version", DefaultVersion).ToString();
                    regKey.Close();
                } else {
                    _version = DefaultVersion;
                }

                // The local XML is parsed again against the installed version. A missing file,
                // failed parse, empty file list or language mismatch all fall back to a fresh
                // CheckForUpdates.
                if (_upgradeXMLParser.ParseUpgradeXML(_updateXmlLocalPath, updates, _version, _language, true)) {
                    bool isValid = true;
                    _updateInfo = updates[0];

                    if (_updateInfo._ListInfo.Count == 0) {
                        Logger.Log.Info("Starting new update because current update XML doesn't have any files to execute: " + _updateInfo.Name);
                        isValid = false;
                    } else if (!_updateInfo.LanguageMatched) {
                        Logger.Log.Info("Starting new update because current update XML doesn't support the current language: " + _updateInfo.Name);
                        isValid = false;
                    }

                    if (isValid) {
                        // Currently we are running from the application data path, in this method, 
                        // so don't need to copy anything.
                        
                        if (GetUpdateFiles != null) {
                            GetUpdateFiles(this, new EventArgs());
                        }
                    } else {
                        CheckForUpdates();
                    }
                } else {
                    CheckForUpdates();
                }
            } else {
                CheckForUpdates();
            }
        }

        /// <summary>
        /// Continues a previously started install. 
        /// </summary>
        /// <param name="updateType">The UpdateDownloadType - this value should have been passed to us from a previous InstallContCompleteArgs param.  It is basically the step we need to continue on with.</param>
        public void ContinuePendingInstall(UpdateDownloadType updateType) {
            // The in-progress flag is cleared before anything else, so a continuation that falls
            // back to a fresh check is not resumed again on the next start.
            SetInProgressRegistryValue(false);
            Logger.Log.Error("Continuing a pending install.");
            // Remember - it is assumed that upon calling this method that there is
            // an update in progress and therefore the update XML and all files that
            // are part of the update will be in the program's private data folder.
            if (File.Exists(_updateXmlLocalPath)) {
                List<UpgradeXMLParser._UpdateInfo> updates = new List<UpgradeXMLParser._UpdateInfo>();
                RegistryKey regKey = Registry.LocalMachine;
                regKey = regKey.OpenSubKey("Software\\Example Vendor\\Example Suite\\DesktopAutoUpdate");

                if (regKey != null) {
                    _version = regKey.GetValue("Version", DefaultVersion).ToString();
                    regKey.Close();
                } else {
                    _version = DefaultVersion;
                }

                // Parse the update XML - we are a private update in progress, but
                // we will only continue it if we find the appropriate info in the XML
                // to allow us to continue on.
                if (_upgradeXMLParser.ParseUpgradeXML(_updateXmlLocalPath, updates, _version, _language, true)) {
                    bool isValid = true;
                    _updateInfo = updates[0];

                    if (_updateInfo._ListInfo.Count == 0) {
                        Logger.Log.Info("Starting new update because current update XML doesn't have any files to execute: " + _updateInfo.Name);
                        CheckForUpdates();
                        return;
                    }
                    if (!_updateInfo.LanguageMatched) {
                        Logger.Log.Info("Starting new update because current update XML doesn't support the current language: " + _updateInfo.Name);
                        CheckForUpdates();
                        return;
                    }

                    // Also, do a quick check to see if the XML
                    // contains files that are downloaded.  If not,
                    // don't do anything because we came here as a private update
                    // but the update is not really valid.

                    foreach (var updateInfo in _updateInfo._ListInfo) {
                        if (updateInfo.LocalName != null) {
                            if (!File.Exists(UpdateFolderPath() + "\\" + updateInfo.LocalName)) {
                                isValid = false;
                            }
                        }
                    }

                    if (isValid) {
                        // An UpdateFile step resumes by reporting a successful download, so the
                        // client proceeds to install. A None step only asks the client to prompt.
                        // Any other step raises nothing.
                        if (updateType == UpdateDownloadType.UpdateFile) { // we need to continue where we were - raising this event allows the client to pick back up
                            this.RaiseDownloadCompleteEvent(new DownloadCompleteArgs(false));
                        } else if (updateType == UpdateDownloadType.None) { // this is what client will do - only want to prompt user

                            if (this.StartInstall != null) {  // client should handle this and prompt the user
                                // StartInstall is raised with null EventArgs.
                                StartInstall(this, null);
                            }
                        }
                    } else {
                        CheckForUpdates();
                    }
                } else {
                    CheckForUpdates();
                }
            } else {
                CheckForUpdates();
            }
        }

        /// <summary>
        /// This method effectively suspends the current install until either 
        /// the user cancels the downloads or re-instates the installation.
        /// If a download completes while the installation is stalled, 
        /// the completion is captured and not acted upon until the installation
        /// is reinstated. This will mean that download 
        /// of other pending files will not commence, therefore essentially, suspending the install.
        /// </summary>
        public void StallInstall() {
            // Only the flag is set. A transfer already running continues, and its completion is
            // held back by OnDownloadedUpdateFile.
            _installationStalled = true;
        }

        /// <summary>
        /// Reinstates the current install that was previously stalled.
        /// This method will check previous events that occurred and 
        /// raise the appropriate DownloadCompleteEvent, for example
        /// the user cancelled the download earlier, simulate a 
        /// download completion with cancelled parameter set to true.
        /// </summary>
        public void ReInstateInstall() {
            _installationStalled = false;
            // A held completion is replayed only when no transfer is running. The field is cleared
            // before the call so the same completion cannot be replayed twice, and the null sender
            // is never read.
            if (!_webClient.IsBusy && _asyncCompletedCapturedEvent != null) {
                AsyncCompletedEventArgs captured = _asyncCompletedCapturedEvent;
                _asyncCompletedCapturedEvent = null;
                this.OnDownloadedUpdateFile(null, captured);
            }
        }

        /// <summary>
        /// Downloads the files of the update found by CheckForUpdates() into the update folder.  This raises
        /// DownloadProgressChanged while it runs and DownloadComplete at the end.
        /// </summary>
        public void DownloadUpdate() {
            try {
                foreach (var fileInfo in _updateInfo._ListInfo) {
                    if (!fileInfo.Downloaded) {
                        WebRequest request = WebRequest.Create(fileInfo.RemotePath);
                        // A HEAD request fetches only the headers, so each file's size is learned
                        // without downloading its body. Other request types keep their default
                        // method.
                        request.Method = request is HttpWebRequest ? "HEAD" : request.Method;
                        using (WebResponse response = request.GetResponse()) {
                            // Sizes are summed only for files not yet downloaded. This total is
                            // the denominator for percentage, time remaining and the disk-full
                            // test.
                            _downloadProgress.BytesTotal += response.ContentLength;
                        }
                    }
                }
            } catch (WebException we) {
                WebExceptionHandler(we, UpdateDownloadType.GetFileSize);
                // A failure while reading sizes ends the whole download as cancelled, and no file
                // transfer is started.
                this.RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
                return;
            }
            // Removing before adding keeps exactly one progress subscription when DownloadUpdate
            // is called more than once.
            _webClient.DownloadProgressChanged -= OnDownloadProgressChanged;
            _webClient.DownloadProgressChanged += OnDownloadProgressChanged;
            // The same WebClient also delivers the XML completion. This handler stays attached
            // until RaiseDownloadCompleteEvent removes it.
            _webClient.DownloadFileCompleted += OnDownloadedUpdateFile;
            // The stopwatch is started once for the whole set of files, so the rate is averaged
            // over all of them. ResetFields replaces it on each check.
            _downloadTime.Start();
            DownloadNextUpdateFile();
        }

        /// <summary>
        /// Cancels an update that is in process of downloading.  DownloadComplete
        /// will be raised with the cancelled flag set to true.
        /// </summary>
        public void CancelDownload() {
            Logger.Log.Info("User cancelled download");

            this._installationStalled = false;
            _webClient.CancelAsync();
            // The captured completion is dropped so a later ReInstateInstall has nothing to
            // replay. RaiseDownloadCompleteEvent below also detaches OnDownloadedUpdateFile, so
            // the cancelled completion that CancelAsync delivers after this call is not handled a
            // second time.
            _asyncCompletedCapturedEvent = null;

            this.RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
        }

        /// <summary>
        /// Cancels an update that is in process of installing.
        /// </summary>
        public void CancelInstall() {
            Logger.Log.Info("User cancelled installation");

            _msiWrapper.Cancel();

            try {
                // ResetFields leaves an unstarted Process here. Reading HasExited on it throws
                // InvalidOperationException, which the catch below expects.
                if (!_installProcess.HasExited) {
                    _installProcess.Kill();
                }
            } catch (InvalidOperationException) {
                // no EXE was started: an MSI or MSP install is cancelled through the wrapper alone
            }
        }

        /// <summary>
        /// Installs the next update in the list
        /// </summary>
        public void InstallUpdate() {
            // Installation always restarts from the first file and its first element.
            _currentUpdateFile = 0;
            _currentExecuteElement = 0;
            InstallNextUpdateFile();
        }

        /// <summary>
        /// Pauses the MSI installpath
        /// </summary>
        public void PauseInstaller() {
            if (_msiWrapper != null) {
                _msiWrapper.Wait();
            }
        }

        /// <summary>
        /// Resumes the MSI installer.
        /// </summary>
        public void ResumeInstaller() {
            if (_msiWrapper != null) {
                _msiWrapper.Resume();
            }
        }

        /// <summary>
        /// SkipUpdate will write a registry val to not install the current update again.
        /// </summary>
        public void SkipUpdate() {
            Logger.Log.InfoFormat("User chose to skip update: {0} ({1})", _updateInfo.Name, _updateInfo.GUID);

            RegistryKey regKey = Registry.CurrentUser;
            try {
                // The flag is per GUID under the current user and is read back when the XML is
                // next checked. Failures are ignored.
                regKey = regKey.CreateSubKey("Software\\Example Vendor\\Example Suite\\DesktopAutoUpdate\\" + _updateInfo.GUID);
                regKey.SetValue("SkipUpdate", 1);
                regKey.Close();
            } catch (Exception) {
               
            }
        }

        /// <summary>
        /// Uses the UserEnvironment class to determine if the user can install the update.
        /// </summary>
        /// <returns>Returns true if the user is an administrator or a power user without Uac Enabled.  Returns false otherwise.</returns>
        public bool UserCanInstall() {
            // UAC in Windows XP will always be false, vista can be true, W7 can be true.
            UserEnvironment userEnv = new UserEnvironment();
            // This is true for any administrator, and on Vista or later also for any user when UAC
            // is enabled.
            return (!userEnv.PreVista && (userEnv.UserAdmin || userEnv.UacEnabled)) || userEnv.UserAdmin;
        }

        /// <summary>
        /// Uses the UserEnvironment class to determine if this process is 
        /// elevated already.
        /// </summary>
        /// <returns>Returns true if this process is elevated.  Returns false
        /// otherwise</returns>
        public bool IsProcessElevated() {
            // UAC in Windows XP will always be false, vista can be true, W7 can be true.
            UserEnvironment userEnv = new UserEnvironment();
            return userEnv.ProcessElevated;
        }

        /// <summary>
        /// Starts a new instance of this program and passes the arguments.  The new instance of
        /// this program will request to be elevated immediately.
        /// </summary>
        /// <param name="arguments">Arguments to pass to new instance of this program</param>
        public void StartElevatedProcess(string arguments) {
            // Start a new instance of this process and our main entry
            // will detect the arguments and elevate this process if it needs to.
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            // The runas verb needs UseShellExecute. It starts this same executable with the given
            // arguments.
            processStartInfo.UseShellExecute = true;
            processStartInfo.Arguments = arguments;  // picked up in Main of AutoUpdater
            processStartInfo.Verb = "runas";
            processStartInfo.FileName = System.Reflection.Assembly.GetExecutingAssembly().Location;

            try {
                Process.Start(processStartInfo);
                // Shutdown happens only after Process.Start returns. If the UAC prompt is
                // declined, Start throws and this instance keeps running.
                Application.Current.Shutdown();
            } catch (Exception) {
                Logger.Log.Error("Exception while starting a new instance of AutoUpdate with elevated privileges. User may have canceled the UAC prompt window. ");
            }
        }

        /// <summary>
        /// Retrieves the update for the next event.
        /// </summary>
        /// <param name="sender">sender of the event (WebClient._xmlUpdateDownload)</param>
        /// <param name="e">arguments for the event (url)</param>
        private void OnDownloadedUpdateXml(object sender, AsyncCompletedEventArgs e) {
            // The handler detaches itself first, whatever the outcome, so completions of the
            // update-file downloads on the shared WebClient never reach it.
            _webClient.DownloadFileCompleted -= OnDownloadedUpdateXml;
            if (e.Error != null) {
                if (e.Error.GetType().Equals(typeof(WebException))) {
                    WebExceptionHandler(e.Error as WebException, UpdateDownloadType.Xml);
                }
            } else if (!e.Cancelled) {
                List<UpgradeXMLParser._UpdateInfo> updates = new List<UpgradeXMLParser._UpdateInfo>();
                if (_upgradeXMLParser.ParseUpgradeXML(_updateXmlLocalPath, updates, _version, _language, true)) {
                    // This starts false, unlike the other parse sites. An update is offered only
                    // if at least one execute element of one file has Install set.
                    bool isValid = false;
                    // Only the first update returned by the parser is considered.
                    _updateInfo = updates[0];
                    if (_updateInfo._ListInfo.Count == 0) {
                        Logger.Log.Info("Update skipped because it doesn't have any files to execute: " + _updateInfo.Name);
                    } else if (!_updateInfo.LanguageMatched) {
                        Logger.Log.Info("Update skipped because it doesn't support the current language: " + _updateInfo.Name);
                    } else {
                        bool hasInstallFile = false;
                        foreach (var updateInfo in _updateInfo._ListInfo) {
                            foreach (var exeAttr in updateInfo._ListExeAttr) {
                                if (exeAttr.Install) {
                                    hasInstallFile = true;
                                    break;
                                }
                            }
                            if (hasInstallFile) {
                                isValid = true;
                                break;
                            }
                        }
                    }

                    if (isValid) {
                        Logger.Log.Info("Valid update found: " + _updateInfo.Name);

                        RegistryKey regKey = Registry.CurrentUser;
                        try {
                            // The skip flag is kept per update GUID under the current user and is
                            // written by SkipUpdate. CreateSubKey makes the key when it is
                            // missing, and a missing value reads as 0. Any registry failure leaves
                            // Skipped as the parser set it.
                            regKey = regKey.CreateSubKey("Software\\Example Vendor\\Example Suite\\DesktopAutoUpdate\\" + _updateInfo.GUID);
                            if ((int)regKey.GetValue("SkipUpdate", 0) == 1) {
                                _updateInfo.Skipped = true;
                            }
                            regKey.Close();
                        } catch (Exception) {

                        }

                        if (UpdateAvailable != null) {
                            UpdateInfo info = new UpdateInfo();
                            info.Name = _updateInfo.Name;
                            info.Version = _updateInfo.Version;
                            info.Bundle = _updateInfo.Bundle;
                            info.Description = _updateInfo.FormattedDescription;
                            info.Billboard = _updateInfo.Billboard;
                            info.ReleaseNotesUrl = _updateInfo.ReleaseNotesUrl;
                            info.Skipped = _updateInfo.Skipped;
                            UpdateAvailable(info);
                            // The method returns only when UpdateAvailable has a subscriber.
                            // Without one it falls through and raises UpdateNotAvailable.
                            return;
                        }
                    }
                }
                // Reached for a failed parse, an update with no files, a language mismatch or no
                // install element. A cancelled XML download raises neither event.
                Logger.Log.Info("No updates found");
                if (UpdateNotAvailable != null) {
                    UpdateNotAvailable(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Download the next update file.
        /// </summary>
        /// <param name="sender">sender of the event (WebClient._updateDownload)</param>
        /// <param name="e">arguments for the event (url)</param>
        private void OnDownloadedUpdateFile(object sender, AsyncCompletedEventArgs e) {
            // Only non-cancelled completions are held back while stalled, and that includes ones
            // that carry an error. A cancellation always falls through and ends the download at
            // once.
            if (this._installationStalled && e != null && e.Cancelled == false) {
                // capture event, so it can be resimulated when installation is reinstated
                _asyncCompletedCapturedEvent = e;
                return;
            }

            if (e != null && e.Cancelled) {
                this.RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
                return;
            }

            if (e != null && e.Error != null) {
                // The index still points at the file that failed, and it is read here only for the
                // log line.
                UpgradeXMLParser._FileInfo fileInfo = _updateInfo._ListInfo[_currentUpdateFile];
                if (e.Error.GetType().Equals(typeof(WebException))) {
                    WebExceptionHandler(e.Error as WebException, UpdateDownloadType.UpdateFile);
                }
                Logger.Log.Info("Error occured downloading file: " + fileInfo.RemotePath, e.Error);
                this.RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
                return;
            }

            // This is taken before the index moves on, so the next file's progress starts from the
            // total reached so far.
            _previousBytesDownloaded = _downloadProgress.BytesDownloaded;
            _currentUpdateFile++;   // download next file
            // The download is complete once the index passes the last file.
            if (_currentUpdateFile >= _updateInfo._ListInfo.Count) { // done, raise complete
                _webClient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(OnDownloadProgressChanged);
                this.RaiseDownloadCompleteEvent(new DownloadCompleteArgs(false));
                return;
            }
            DownloadNextUpdateFile();        // download next
        }

        /// <summary>
        /// Track the number of bytes for a file we're downloading.
        /// </summary>
        /// <param name="sender">sender of the event (WebClient._webClient)</param>
        /// <param name="e">arguments for the event (Progress)</param>
        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            // BytesReceived counts only the current file, so bytes from files already finished are
            // added to it. For example, 40,000,000 earlier bytes plus 5,000,000 received gives
            // 45,000,000.
            _downloadProgress.BytesDownloaded = _previousBytesDownloaded + e.BytesReceived;
            // The multiply comes before the divide so integer division keeps precision. For
            // example, 45,000,000 of 120,000,000 bytes gives 4,500,000,000 / 120,000,000 = 37. A
            // zero total reports 0 rather than dividing by zero.
            _downloadProgress.Percentage = _downloadProgress.BytesTotal != 0 ? (int)((100 * _downloadProgress.BytesDownloaded) / _downloadProgress.BytesTotal) : 0;

            long bytesLeft = _downloadProgress.BytesTotal != 0 ? _downloadProgress.BytesTotal - _downloadProgress.BytesDownloaded : 0;

            // Elapsed time is truncated to whole seconds, so during the first second rate is 0 and
            // SecondsRemaining is reported as 0.
            long elapsedSecs = (long)_downloadTime.Elapsed.TotalSeconds;
            long rate = elapsedSecs != 0 ? _downloadProgress.BytesDownloaded / elapsedSecs : 0;

            // For example, 45,000,000 bytes in 15 s gives a rate of 3,000,000 B/s. With 75,000,000
            // bytes left that is 25 seconds.
            _downloadProgress.SecondsRemaining = rate != 0 ? bytesLeft / rate : 0;
            if (DownloadProgressChanged != null) {
                DownloadProgressChanged(_downloadProgress);
            }
        }

        /// <summary>
        /// Track the progress of MSP/MSI installers.
        /// </summary>
        /// <param name="progress">InstallProgress object to dispatch the percent done information</param>
        private void OnInstallProgressChanged(InstallProgress progress) {
            if (InstallProgressChanged != null) {
                InstallProgressChanged(progress);
            }
        }

        /// <summary>
        /// Processes an EXE that needs to be launched
        /// </summary>
        /// <param name="sender">the sender of this event</param>
        /// <param name="e">EventArgs (none in our case)</param>
        private void OnProcessExited(object sender, EventArgs e) {
            // The handler is detached before continuing. Each EXE gets a new Process, and the
            // handler must act only once for this run.
            _installProcess.Exited -= new EventHandler(OnProcessExited);

            UpgradeXMLParser._FileInfo fileInfo = _updateInfo._ListInfo[_currentUpdateFile];
            UpgradeXMLParser._ExecuteAttr executeAttr = fileInfo._ListExeAttr[_currentExecuteElement];
            string Path = executeAttr.Path != "" ? executeAttr.Path : fileInfo.LocalName;
            // Any non-zero exit code ends the whole install as failed, and the remaining elements
            // are not run.
            if (_installProcess.ExitCode != 0) {
                Logger.Log.Info("Installer EXE " + Path + " exited with error code: " + _installProcess.ExitCode);
                if (InstallComplete != null) {
                    InstallComplete(new InstallCompleteArgs(true));
                }
            } else {
                Logger.Log.Info("Installer EXE " + Path + " exited with error code 0");
                this.OnInstalledUpdateFile();
            }
        }

        /// <summary>
        /// After we install a file, we could have additional things in the exe element
        /// that need to be completed (like execute another file, or something) so we
        /// process the installs of the update.xml here.
        /// </summary>
        private void OnInstalledUpdateFile() {
            // Installation walks a two-level cursor, first the execute elements of a file and then
            // the next file. For example, file 0 with 2 elements and file 1 with 1 run (0,0),
            // (0,1), (1,0) and then raise InstallComplete(false).
            _currentExecuteElement++;
            if (_currentExecuteElement >= _updateInfo._ListInfo[_currentUpdateFile]._ListExeAttr.Count) {
                _currentUpdateFile++;
                _currentExecuteElement = 0;
            }

            if (_currentUpdateFile >= _updateInfo._ListInfo.Count) {
                if (InstallComplete != null) {
                    InstallComplete(new InstallCompleteArgs(false));
                }
            } else {
                InstallNextUpdateFile();
            }
        }

        /// <summary>
        /// Downloads all files in the current download list, one at a time.  This raises
        /// a download complete event at the completion.
        /// </summary>
        private void DownloadNextUpdateFile() {
            // Once the index is past the last file this does nothing.
            if (_currentUpdateFile < _updateInfo._ListInfo.Count) {
                UpgradeXMLParser._FileInfo fileInfo = _updateInfo._ListInfo[_currentUpdateFile];

                // if we didn't already download it, get it, otherwise move on to the next file
                if (fileInfo.Downloaded == false) {
                    Logger.Log.Info("Downloading update file: " + fileInfo.RemotePath);
                    string localPath = UpdateFolderPath(); // path on disk
                    // The flag is set before the transfer starts, so a failed file still counts as
                    // downloaded and is passed over by a later DownloadUpdate on this object, both
                    // in the sizing loop and here.
                    fileInfo.Downloaded = true; // we just set this up front because we don't care if it errors out
                    Directory.CreateDirectory(localPath);
                    try {
                        // UpdateFolderPath ends with a backslash, so LocalName can be appended
                        // directly.
                        _webClient.DownloadFileAsync(new Uri(fileInfo.RemotePath), localPath + fileInfo.LocalName);
                    } catch (Exception ex) {
                        Logger.Log.Error("Error downloading update file: " + fileInfo.RemotePath, ex);
                        RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
                    }
                } else {
                    // An already downloaded file is passed over by calling the completion handler
                    // with null args. Every stall, cancel and error check there requires e !=
                    // null, so it simply advances to the next file. Each consecutive downloaded
                    // file adds one level of recursion.
                    OnDownloadedUpdateFile(null, null);
                }
            }
        }

        /// <summary>
        /// Installs the next file in the download list.  NOTE: execute processes
        /// should not be run until the EXE has completed, because some of the EXE
        /// files could be the installer so we don't want to start it before the install
        /// runs.  Only if one of the EXE's needs to execute first would we run it 
        /// immediately here.
        /// </summary>
        private void InstallNextUpdateFile() {
            if (_currentUpdateFile < _updateInfo._ListInfo.Count) {
                if (_currentExecuteElement < _updateInfo._ListInfo[_currentUpdateFile]._ListExeAttr.Count) {
                    UpgradeXMLParser._FileInfo fileInfo = _updateInfo._ListInfo[_currentUpdateFile];
                    UpgradeXMLParser._ExecuteAttr executeAttr = fileInfo._ListExeAttr[_currentExecuteElement];

                    // Elements without Install are not run and simply advance the cursor.
                    if (executeAttr.Install) {
                        string updatePath = UpdateFolderPath();
                        // An empty Path means the downloaded file itself is run.
                        string path = executeAttr.Path != "" ? executeAttr.Path : fileInfo.LocalName;
                        updatePath += path;

                        if (executeAttr.UpdateType == UpgradeXMLParser._UpdateType.EXE) {
                            Logger.Log.Info("Starting process " + updatePath + " " + executeAttr.Params);
                            try {
                                _installProcess = new Process();
                                _installProcess.StartInfo.FileName = updatePath;
                                _installProcess.StartInfo.Arguments = executeAttr.Params;
                                _installProcess.StartInfo.WorkingDirectory = UpdateFolderPath();
                                // Exited is raised only when EnableRaisingEvents is set. The next
                                // element starts from OnProcessExited, so EXEs run strictly one
                                // after another.
                                _installProcess.EnableRaisingEvents = true;
                                _installProcess.Exited += OnProcessExited;
                                _installProcess.Start();
                            } catch (Exception ex) {
                                Logger.Log.Error("Error starting process: " + updatePath + " " + executeAttr.Params, ex);
                                if (InstallComplete != null) {
                                    InstallComplete(new InstallCompleteArgs(true));
                                }
                            }
                        } else {
                            uint returnVal = 0;
                            // The same log file is used for every MSI and MSP of one update, named
                            // after its GUID in the temp folder.
                            _msiWrapper.EnableLogging(Path.GetTempPath() + "Example_Desktop_" + _updateInfo.GUID + ".log");
                            if (executeAttr.UpdateType == UpgradeXMLParser._UpdateType.MSI) {
                                Logger.Log.Info("Starting MSI installation " + updatePath + " " + executeAttr.Params);
                                // The MSI and MSP calls return their result code directly, so the
                                // cursor advances here without waiting for an event.
                                returnVal = _msiWrapper.InstallProduct(updatePath, executeAttr.Params);
                            } else {
                                Logger.Log.Info("Starting MSP installation " + updatePath + " " + executeAttr.Params);
                                returnVal = _msiWrapper.ApplyPatch(updatePath, executeAttr.Params);
                            }
                            // A reboot-required result is treated as a successful install and the
                            // next element runs.
                            if (returnVal == MsiWrapper.ERROR_SUCCESS_REBOOT_REQUIRED) {
                                Logger.Log.Info("Installation completed - Windows installer indicated that a reboot is required");
                                OnInstalledUpdateFile();
                            } else if (returnVal != MsiWrapper.ERROR_SUCCESS) {
                                Logger.Log.Info("Installation failed - MSI " + updatePath + " returned " + returnVal);
                                switch (returnVal) {
                                    // The installer-running and other-version results raise only
                                    // their own events, not InstallComplete, and leave the cursor
                                    // where it is.
                                    case MsiWrapper.ERROR_INSTALLER_ALREADY_RUNNING: // another installation is already in progress
                                        if (ErrorInstallerRunning != null) {
                                            ErrorInstallerRunning(this, new EventArgs());
                                        }
                                        break;
                                    case MsiWrapper.ERROR_ANOTHER_VERSION_INSTALLED: // another version of this product is already installed
                                        if (ErrorAnotherVersionInstalled != null) {
                                            ErrorAnotherVersionInstalled(this, new EventArgs());
                                        }
                                        break;
                                    case MsiWrapper.ERROR_CANNOT_INSTALL_IT_POLICY: // installation prohibited by system policy
                                        Logger.Log.Error("Cannot install because of the security policy");
                                        if (InstallComplete != null) {
                                            InstallComplete(new InstallCompleteArgs(true));
                                        }
                                        break;
                                    default:
                                        if (InstallComplete != null) {
                                            InstallComplete(new InstallCompleteArgs(true));
                                        }
                                        break;
                                }
                            } else {
                                Logger.Log.Info("Installation completed - MSI " + updatePath);
                                OnInstalledUpdateFile();
                            }
                        }
                    } else {
                        OnInstalledUpdateFile();
                    }
                }
            }
        }

        /// <summary>
        /// Constructs the update folder path using the AutoUpdater's ApplicationData folder and the _updateInfo GUID.
        /// </summary>
        /// <returns>AutoUpdater's ApplicationData path with the update folder path.</returns>
        private string UpdateFolderPath() {
            // The trailing backslash lets callers append file names directly, for example
            // ...\Updates\<GUID>\setup.exe.
            return ConstantFolders.ApplicationData.Combine<IFolderPath>("Updates", _updateInfo.GUID).OriginalPath + "\\";
        }

        /// <summary>
        /// Resets all fields to their default state
        /// </summary>
        private void ResetFields() {
            _currentExecuteElement = 0;
            _currentUpdateFile = 0;
            _previousBytesDownloaded = 0;
            // This unstarted Process lets CancelInstall run before any EXE has been started.
            _installProcess = new Process();
            _downloadTime = new Stopwatch();
            _downloadProgress = new DownloadProgress();
            _updateInfo = new UpgradeXMLParser._UpdateInfo();
        }

        /// <summary>
        /// Raises the DownloadComplete event and stops listening for completed update file downloads.
        /// </summary>
        /// <param name="args">The download completion arguments</param>
        private void RaiseDownloadCompleteEvent(DownloadCompleteArgs args) {
            if (DownloadComplete != null) {
                DownloadComplete(args);
            }
            // OnDownloadedUpdateFile is detached on every completion, success, error or cancel.
            // DownloadUpdate attaches it again for the next run.
            _webClient.DownloadFileCompleted -= OnDownloadedUpdateFile; // unsubscribe since we are starting on the next update (if applicable).
        }
    }
}
