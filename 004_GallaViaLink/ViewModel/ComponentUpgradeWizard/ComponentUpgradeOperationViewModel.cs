/*
 * Downloads a component installer, checks its signature, asks the main window whether the
 * application may close, launches the installer and then closes the main window. All of this runs
 * on one background task started by StartOperation. The steps run strictly in that order, and any
 * failure stops the chain. A download or verification failure returns before the shutdown request.
 * A cancel or launch failure after the request sends the end-session message that withdraws it.
 * IsCancelled is written by CancelOperation on the caller's thread and polled by the task, and
 * OnOperationCompleted fires once when the task ends, whatever the outcome.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Torrora.Common.Filesystem;
using Torrora.Common.Utilities.Events;

using CalneVio.Common;
using CalneVio.Common.Constants;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common;
using CalneVio.Services.Native;
using CalneVio.Shell.Resources;

namespace CalneVio.Shell.ViewModel.ComponentUpgradeWizard
{
    /// <summary>
    /// View model which controls stage process of downloading and launching of component upgrade
    /// </summary>
    /// <remarks>
    /// 1) DownloadComponentInstaller(). Downloads file by installerUrl
    /// 2) RequestDesktopShutdown(). Waits unitl desktop will be ready to shutdown.
    /// 3) LaunchComponentInstaller(). Launches installer
    /// 4) ShutdownDesktop(). Quit main window if installation was launched successfully
    /// </remarks>
    internal class ComponentUpgradeOperationViewModel : ApplicationContentViewModel
    {
        #region Private Fields ///////////////////////////////////////////////////////////////////

        /// <summary>
        /// Standard Win32 window message identifiers: WM_CLOSE asks a window to close,
        /// WM_QUERYENDSESSION asks whether it agrees to the session ending, and WM_ENDSESSION tells
        /// it the outcome of that query.
        /// </summary>
        private const uint WM_CLOSE = 0x0010;
        private const uint WM_QUERYENDSESSION = 0x0011;
        private const uint WM_ENDSESSION = 0x0016;

        // Short name of the component. Used in logs and as location of downloaded installer name
        private readonly string _componentName;

        // Address of the file which would be downloaded. Must end with file name
        private readonly string _installerUrl;

        /// <summary>
        /// Shared between the download step on the background task and CancelOperation, which calls
        /// CancelAsync on it from another thread.
        /// </summary>
        private readonly WebFileDownloader _downloader;

        #endregion ///////////////////////////////////////////////////////////////////////////////   

        #region Public Fields ////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Event is raised when asynchronous upgrade process is finished.
        /// Consumer should check IsCancelled and IsSuccessful properties.
        /// </summary>
        public EventHandler OnOperationCompleted;

        #endregion

        #region Native Methods ///////////////////////////////////////////////////////////////////

        /// <summary>
        /// SendMessage blocks until the target window procedure returns and hands back its result,
        /// which RequestDesktopShutdown uses as the window's answer.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// PostMessage only queues the message and returns without waiting, so ShutdownDesktop does
        /// not block on the window closing.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern IntPtr PostMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        #endregion ///////////////////////////////////////////////////////////////////////////////

        #region Public Properties ////////////////////////////////////////////////////////////////

        /// <summary>
        /// Gets current status of the underlined components
        /// </summary>
        public string ProgressStatus { get; private set; }

        /// <summary>
        /// Gets a reference to the progress view model
        /// </summary>
        public ProgressViewModel Progress { get; private set; }

        /// <summary>
        /// Gets whether the upgrading process was cancelled
        /// </summary>
        public bool IsCancelled { get; private set; }

        /// <summary>
        /// Gets whether the upgrading successfully launch.
        /// It also indicates that desktop is about to shutdown
        /// </summary>
        public bool IsSuccessful { get; private set; }

        #endregion ///////////////////////////////////////////////////////////////////////////////

        #region Constructors /////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Only stores the inputs and prepares the initial status text; nothing is downloaded until
        /// StartOperation is called.
        /// </summary>
        public ComponentUpgradeOperationViewModel(string componentName, string installerUrl)
        {
            _componentName = componentName;
            _installerUrl = installerUrl;
            _downloader = new WebFileDownloader();

            ProgressStatus = string.Format(Language.ComponentUpgradeDownload, Language.ProductName);
            Progress = new ProgressViewModel();
        }

        #endregion ///////////////////////////////////////////////////////////////////////////////  

        #region Public Methods ///////////////////////////////////////////////////////////////////

        /// <summary>
        /// Attempts to cancel component upgrading operation
        /// </summary>
        public void CancelOperation()
        {
            LogService.Logger.InfoFormat("Upgrading cancelled. Component: {0}", _componentName);

            // Setting the flag lets the waiting loop in StartOperation stop at its next check, at
            // most one 200 ms sleep later, and makes the launch step back out even when the
            // download has already finished.
            IsCancelled = true;

            // Targets an in-progress download; once the download step is over, only the flag above
            // stops the remaining steps.
            _downloader.CancelAsync();
        }

        /// <summary>
        /// Starts upgrading process asynchronously.
        /// It would raise OnOperationCompleted() event upon finish
        /// </summary>
        public void StartOperation()
        {
            // Runs the whole chain on a background task so the caller returns at once; results are
            // reported only through ProgressStatus, the two flags and the completion event.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
                                                             {
                                                                 try
                                                                 {
                                                                     IFilePath downloadedInstallerPath = null;
                                                                     // A false result means the installer is missing or
                                                                     // failed verification; IsSuccessful stays false and
                                                                     // IsCancelled is unchanged, so the consumer sees a
                                                                     // plain failure.
                                                                     if (!DownloadComponentInstaller(_installerUrl,
                                                                                                     out downloadedInstallerPath))
                                                                     {
                                                                         LogService.Logger.ErrorFormat(
                                                                             "Failed to upgrade component. Couldn't download installer from {0}",
                                                                             _installerUrl);
                                                                         return;
                                                                     }

                                                                     ProgressStatus =
                                                                         string.Format(
                                                                             Language.ComponentUpgradeBusyWait,
                                                                             Language.ProductName);

                                                                     // Polls the main window every 200 ms until it agrees
                                                                     // to shut down or the operation is cancelled; a zero
                                                                     // reply means the window refused, for example while
                                                                     // busy, and the loop retries.
                                                                     while (!IsCancelled)
                                                                     {
                                                                         // Any non-zero reply ends the wait, since only zero
                                                                         // is treated as a refusal.
                                                                         if (RequestDesktopShutdown() != 0)
                                                                         {
                                                                             break;
                                                                         }

                                                                         LogService.Logger.InfoFormat(
                                                                             "Desktop is busy and can't be shutdown. Keep waiting...");

                                                                         System.Threading.Thread.Sleep(200);
                                                                     }

                                                                     ProgressStatus =
                                                                         string.Format(Language.ComponentUpgradeLaunch,
                                                                                       Language.ProductName);
                                                                     // Cancellation is checked again because the loop
                                                                     // above also exits on cancel; in either failure case
                                                                     // the shutdown request is withdrawn so the main
                                                                     // window keeps running.
                                                                     if (IsCancelled ||
                                                                         !LaunchComponentInstaller(downloadedInstallerPath))
                                                                     {
                                                                         CancelDesktopShutdown();
                                                                         LogService.Logger.ErrorFormat(
                                                                             "Failed to upgrade component. {0}",
                                                                             (IsCancelled
                                                                                  ? "Operation was cancelled"
                                                                                  : "Couldn't launch installer"));
                                                                         return;
                                                                     }

                                                                     ProgressStatus =
                                                                         string.Format(
                                                                             Language.ComponentUpgradeShutdown,
                                                                             Language.ProductName);
                                                                     // The main window is closed only after the installer
                                                                     // has started, so a failed launch never takes the
                                                                     // application down.
                                                                     ShutdownDesktop();

                                                                     // Set after ShutdownDesktop returns; because the
                                                                     // close message is posted, not sent, the window may
                                                                     // still be open when completion handlers read this
                                                                     // flag.
                                                                     IsSuccessful = true;
                                                                 }
                                                                 catch (Exception)
                                                                 {
                                                                     // Rethrows unchanged; the finally block still raises
                                                                     // the completion event before the exception leaves
                                                                     // the task.
                                                                     throw;
                                                                 }
                                                                 finally
                                                                 {
                                                                     // Raised on the background thread on every exit
                                                                     // path, including the early returns and exceptions,
                                                                     // so handlers must marshal any UI work themselves.
                                                                     Eventer.Raise(this, OnOperationCompleted);
                                                                 }
                                                             });
        }

        #endregion ///////////////////////////////////////////////////////////////////////////////

        #region Internal Methods /////////////////////////////////////////////////////////////////

        /// <summary>
        /// Downloads file to the local folder using secure transport and verifies digital signature
        /// </summary>
        /// <param name="installerUrl">Url address of the installer file</param>
        /// <param name="downloadedFilePath">File path of the downloaded and verified file</param>
        /// <returns>true - file was successful downloaded and verified; false - otherwise</returns>
        internal bool DownloadComponentInstaller(string installerUrl, out IFilePath downloadedFilePath)
        {
            // Cleared first so every false return leaves the out value null.
            downloadedFilePath = null;
            try
            {
                LogService.Logger.DebugFormat("Attemp to download installer from \"{0}\"", installerUrl);

                // A malformed URL throws here and is turned into a false result by the catch
                // below.
                var uri = new Uri(installerUrl);

                // Takes the last path segment as the file name: for a URL whose path is
                // /files/setup.msi the segments are "/", "files/" and "setup.msi", giving
                // "setup.msi".
                var fileName = uri.Segments.Last();
                if (string.IsNullOrEmpty(fileName))
                {
                    LogService.Logger.ErrorFormat(
                        "Failed to download installer from \"{0}\". Unexpected file name", installerUrl);
                    return false;
                }

                // Targeted file path is %LocalSettings%\Downloaded Installations\<vendor>\<component>\<url hash>\<installer file>
                var localFolder = ConstantFolders.LocalApplicationData.Combine<IFolderPath>("Downloaded Installations",
                                                                    "Example Vendor",
                                                                    _componentName,
                                                                    uri.GetHashCode().ToString("X"));

                // The last folder level is the URI hash in hexadecimal, e.g. a hash of 305419896
                // gives "12345678", so downloads from different URLs normally land in separate
                // folders; the whole chain is created if absent.
                localFolder.EnsureExists();

                IFilePath filePath = localFolder.Combine<IFilePath>(fileName);

                // The target path depends only on the component and the URL, so a repeated attempt
                // for the same URL writes to the same file.
                _downloader.DownloadAsFile(installerUrl, filePath);

                // Checks the downloaded file's signature before the file is ever executed; any
                // result other than Success rejects it.
                var fileVerificationResult = FileVerification.VerifyTorroraSignature(filePath.NativePath);
                if (fileVerificationResult != FileVerificationResult.Success)
                {
                    LogService.Logger.ErrorFormat(
                        "Failed to verify downloaded file. Reason: {0}, url: {1}",
                        Enum.GetName(typeof (FileVerificationResult), fileVerificationResult),
                        installerUrl);

                    // The rejected file is removed so it cannot be picked up later from the
                    // download folder.
                    filePath.Delete();

                    return false;
                }

                downloadedFilePath = filePath;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as an invalid URL or a failed download, is logged and
                // reported as false rather than propagated.
                LogService.Logger.ErrorFormat("Failed to download installer from \"{0}\". Exception: {1}", installerUrl, ex);
            }

            return false;
        }

        /// <summary>
        /// Request desktop to prepare for shutdown
        /// </summary>
        /// <returns>0 - it's impossible to request shutdown; 1 - shutdown was requested; -1 otherwise</returns>
        internal int RequestDesktopShutdown()
        {
            LogService.Logger.DebugFormat("Request for desktop shutdown");

            IntPtr sendResult = IntPtr.Zero;

            // The window handle is read and the message sent on the dispatcher's thread;
            // sendResult is captured by the closure and read after Invoke returns.
            Dispatcher.Invoke(new Action(() =>
                                             {
                                                 var mainWindow = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                                                 const int endSessionActionCode = 1;
                                                 // Sends WM_QUERYENDSESSION synchronously with the
                                                 // end-session action code in lParam; the window's
                                                 // reply, zero meaning refusal, becomes the return
                                                 // value.
                                                 sendResult = SendMessage(mainWindow, WM_QUERYENDSESSION, IntPtr.Zero, new IntPtr(endSessionActionCode));

                                                 if (sendResult.ToInt32() == 0)
                                                 {
                                                     LogService.Logger.DebugFormat("Can't shutdown desktop");
                                                 }
                                             }));

            // Zero tells StartOperation to keep waiting, and any other value ends its wait.
            return sendResult.ToInt32();
        }

        /// <summary>
        /// Launches windows installer file using elevated privileges
        /// </summary>
        /// <param name="downloadedFilePath"></param>
        /// <returns></returns>
        internal bool LaunchComponentInstaller(IFilePath downloadedFilePath)
        {
            LogService.Logger.DebugFormat("Launch component installer");

            // Rename folder with installer to contain ProductCode to prevent
            // conflicts with running installer in case of multiple attempts to upgrade
            var productCode = WindowsInstaller.QueryProductCode(downloadedFilePath.NativePath);
            // Without a product code the installer cannot be moved into its product-specific
            // folder, so launching stops here.
            if (string.IsNullOrEmpty(productCode))
            {
                LogService.Logger.ErrorFormat("Failed to retrive product code from installer file: {0}", downloadedFilePath.NativePath);
                return false;
            }

            var installerFilePath = downloadedFilePath;

            // Computes the installer's path inside a folder named after the product code instead
            // of the URL hash; nothing is moved yet.
            installerFilePath = installerFilePath.RenameAncestor(installerFilePath.Parent, productCode);

            // Remove stale data from old installations
            installerFilePath.Parent.TryDelete(FolderDeleteOptions.AllFilesAndFolders);

            // The target folder was emptied just above so the move can take its place; if the move
            // fails the installer is not launched.
            if (!downloadedFilePath.Parent.TryMove(installerFilePath.Parent))
            {
                LogService.Logger.ErrorFormat("Failed to rename installer file folder to produce code: {0}", downloadedFilePath.Parent.NativePath);
                return false;
            }

            // It must be writtable folder
            IFilePath temporaryLogFilePath = new FilePath(Path.GetTempPath() + "\\BB_" + _componentName);

            // Starts the installer from its new location and writes its log under the user's
            // temporary folder, in a file named from the component name; the launcher's success
            // flag is returned.
            return WindowsInstaller.LaunchInstaller(installerFilePath.NativePath, temporaryLogFilePath.NativePath);
        }

        /// <summary>
        /// Cancel previous desktop shutdown request. Desktop would continue to operate
        /// </summary>
        internal void CancelDesktopShutdown()
        {
            LogService.Logger.DebugFormat("Cancel desktop shutdown");

            Dispatcher.Invoke(new Action(() =>
                                             {
                                                 var mainWindow = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                                                 const int restartOrStart = 0;
                                                 // A zero wParam on WM_ENDSESSION tells the window
                                                 // that the session is not ending, so it can undo
                                                 // whatever it prepared for the earlier
                                                 // WM_QUERYENDSESSION.
                                                 IntPtr sendResult = SendMessage(mainWindow, WM_ENDSESSION, IntPtr.Zero, new IntPtr(restartOrStart));

                                                 LogService.Logger.DebugFormat("Sent message to end main window session. Result: {0}", sendResult.ToInt32());
                                             }));
        }

        /// <summary>
        /// Shutdowns desktop
        /// </summary>
        internal void ShutdownDesktop()
        {
            LogService.Logger.DebugFormat("Shutdown desktop");

            Dispatcher.Invoke(new Action(() =>
                                             {
                                                 var mainWindow = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                                                 // Posts WM_CLOSE, the message a window gets from its
                                                 // close button, and returns without waiting for the
                                                 // window to handle it.
                                                 var sendResult = PostMessage(mainWindow, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

                                                 LogService.Logger.DebugFormat("Sent message to end main window session. Result: {0}", sendResult.ToInt32());
                                             }));
        }

        #endregion ///////////////////////////////////////////////////////////////////////////////        
    }
}
