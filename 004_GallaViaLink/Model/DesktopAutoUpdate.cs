/*
 * View model that tracks a pending desktop update through a DesktopState value and drives its
 * download and install. The constructor reads the update temp files to set the starting state,
 * watches them so a new update switches the state to Aailable, and registers the check-for-updates
 * command. DesktopUpdateInstallCommand fetches the update info and either acts at once or asks the
 * user first, then calls DownloadDesktopUpdate, which on success hands over to
 * InstallDesktopUpdate. Installing verifies the installer's signature, starts it and closes the
 * main window. Every error state goes through ShowAutoUpdateError, which shows a dialog and then
 * resets the state from the temp files.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Microsoft.Practices.Prism.Commands;
using Unity;
using CalneVio.AutoUpdate.Common;
using Torrora.Common.Filesystem;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Shell.Dialogs;
using CalneVio.Shell.Resources;
using System.IO;
using System.Diagnostics;
using CalneVio.Shell.Views;


namespace CalneVio.Shell.Model
{
    public class DesktopAutoUpdate : ViewModelBase
    {
        #region Private fileds
        /// <summary>
        /// Guards the state change together with its notifications.
        /// </summary>
        private readonly object _desktopUpdateLocker;
        private readonly UpdateTempFiles _updateTempFiles;

        public DesktopState _desktopUpdateState;
        private UpdateDwonloadInfo m_downloadInfo;
        #endregion

        #region public fields for clients
        /// <summary>
        /// Raises change notifications for the four derived properties as well, because they are
        /// computed from this state and keep no values of their own.
        /// </summary>
        public DesktopState DesktopUpdateState
        {
            get { return _desktopUpdateState; }
            set
            {
                if(_desktopUpdateState != value)
                {
                    lock(_desktopUpdateLocker)
                    {
                        _desktopUpdateState = value;
                        OnPropertyChanged("DesktopUpdateState");
                        OnPropertyChanged("UpdateReady");
                        OnPropertyChanged("UpdateAvailable");
                        OnPropertyChanged("UpdateDownloading");
                        OnPropertyChanged("UpdateReadyStateDescription");
                    }
                }
            }
        }


        public UpdateDwonloadInfo DownloadInfo
        {
            get
            {
                return m_downloadInfo;
            }
            private set
            {
                m_downloadInfo = value;
                OnPropertyChanged("DownloadInfo");
            }
        }

        public ProgressViewModel DesktopUpdateDownloadProgress { get; set; }

        /// <summary>
        /// Same states as UpdateAvailable except Downloading, so it is false while a download runs.
        /// </summary>
        public bool UpdateReady
        {
            get
            {
                return DesktopUpdateState == DesktopState.Aailable ||
     DesktopUpdateState == DesktopState.InstallReady || DesktopUpdateState == DesktopState.DownloadReady;
            }
        }

        public bool UpdateAvailable
        {
            get
            {
                return DesktopUpdateState == DesktopState.Aailable ||
	DesktopUpdateState == DesktopState.InstallReady || DesktopUpdateState == DesktopState.DownloadReady || 
	DesktopUpdateState == DesktopState.Downloading;
            }
        }

        public bool UpdateDownloading
        {
            get { return DesktopUpdateState == DesktopState.Downloading; }
        }

        /// <summary>
        /// Gives the "update available" text for Aailable, DownloadReady and InstallReady; every
        /// other state, Downloading included, yields null.
        /// </summary>
        public string UpdateReadyStateDescription
        {
            get
            {
                if(DesktopUpdateState == DesktopState.Aailable ||
                    DesktopUpdateState == DesktopState.DownloadReady ||
                    DesktopUpdateState == DesktopState.InstallReady)
                {
                    return Language.DesktopUpdateAvailable;
                }
                else if(DesktopUpdateState == DesktopState.Downloading)
                {
                    return null;
                }

                return null;
            }
        }

        public ICommand DesktopUpdateInstallCommand { get; private set; }
        public ICommand DesktopUpdateCancelCommand { get; private set; }
        #endregion
        #region private methods
        /// <summary>
        /// Only DownloadError, InstallError and Error show a dialog; in any other state it returns
        /// without changing anything.
        /// </summary>
        private void ShowAutoUpdateError()
        {
            string title;
            string description;
            if(DesktopUpdateState == DesktopState.DownloadError)
            {
                title = Language.DesktopUpdateDownloadErrorTitle;
                description = Language.DesktopUpdateDownloadErrorDes;
            }
            else if(DesktopUpdateState == DesktopState.InstallError)
            {
                title = Language.DesktopUpdateInstallErrorTitle;
                description = Language.DesktopUpdateInstallErrorDes;
            }
            else if(DesktopUpdateState == DesktopState.Error)
            {
                title =  Language.DesktopUpdateErrorTitle;
                description = Language.DesktopUpdateErrorDes;
            }
            else
            {
                return;
            }

            MessageDialogBox.ShowMessage(title, title,
                                         description,
                                         MessageBoxImage.Error, MessageBoxButton.OK);
            // After the user dismisses the error, the state goes back to Aailable or NoAvailable
            // according to the temp files, so the install command can be tried again.
            DesktopUpdateState = _updateTempFiles.UpdateAvailable() ? DesktopState.Aailable : DesktopState.NoAvailable;
        }

        private void InitializeCommands()
        {
            // Captured by both lambdas below: the can-execute check returns false while this is
            // true, blocking a second run until each path resets it.
            bool installCommandExecuted = false;
            DesktopUpdateInstallCommand = new CommandBase(p =>
        {
            installCommandExecuted = true;
            var updateInfo = UpdateTempFiles.GetUpdateInfo();
            DownloadInfo = updateInfo;
            if(updateInfo != null)
            {
                // Downloaded chooses the step: an already downloaded package goes straight to
                // InstallReady, otherwise DownloadReady.
                DesktopUpdateState = updateInfo.Downloaded ? DesktopState.InstallReady : DesktopState.DownloadReady; 
                // A parameter of false means act without asking. A null or true parameter shows
                // the dialog instead; a non-bool parameter fails the cast.
                if(p != null && (bool)p == false)
                {
                    if(DesktopUpdateState == DesktopState.DownloadReady)
                    {
                        DownloadDesktopUpdate(updateInfo);
                    }
                    else if(DesktopUpdateState == DesktopState.InstallReady)
                    {
                        InstallDesktopUpdate(updateInfo);
                    }
                    installCommandExecuted = false;
                }
                else
                {
                    DesktopUpdateViewModel viewModel = new DesktopUpdateViewModel(updateInfo.Downloaded, updateInfo.Description);
                    string description = Language.DesktopUpdateAvailableTitle;
                    string title = Language.DesktopUpdateAvailableTitle;
                    // The Get Update button carries true and Later carries false; only a bool true
                    // result goes on to download or install.
                    object result = MessageDialogBox.ShowContent(title, description,
                                                                 viewModel, MessageBoxImage.Information,
                                                                 new DialogButton[]
                                                                 {
                                                                     new DialogButton(Language.GetUpdate, true),
                                                                     new DialogButton(Language.UpdateLater, false)
                                                                 },
                                                                 600, null);
                    if(result is bool && (bool)result)
                    {
                        if(DesktopUpdateState == DesktopState.DownloadReady)
                        {
                            DownloadDesktopUpdate(updateInfo);
                        }
                        else if(DesktopUpdateState == DesktopState.InstallReady)
                        {
                            InstallDesktopUpdate(updateInfo);
                        }
                    }
                    installCommandExecuted = false;
                }
            }
            else
            {
                LogService.Logger.Error("Get the desktop update info failed.");
                DesktopUpdateState = DesktopState.Error;
                ShowAutoUpdateError();
                installCommandExecuted = false;
            }
        }, e => !installCommandExecuted);
            // Forwards to whatever cancel command the progress model holds when pressed;
            // DownloadDesktopUpdate installs a new one for each download.
            DesktopUpdateCancelCommand = new CommandBase(p =>
        {
            if(DesktopUpdateDownloadProgress.CancelCommand != null)
            {
                DesktopUpdateDownloadProgress.CancelCommand.Execute(null);
            }
        });
        }

        #endregion
        public DesktopAutoUpdate()
        {
            _desktopUpdateLocker = new object();
            //Desktop Update downloade progress
            DesktopUpdateDownloadProgress = new ProgressViewModel();
            UpdateTempFiles.BBLinkCheckUpdate();
            _updateTempFiles = new UpdateTempFiles(UpdateProcess.BBLink);
            //check the Desktop Update Status when the system start
            DesktopUpdateState = _updateTempFiles.UpdateAvailable() ? DesktopState.Aailable : DesktopState.NoAvailable;
            if(DesktopUpdateState == DesktopState.Aailable)
            {
                //handle launch with pending package update anyway.
                DownloadInfo = UpdateTempFiles.GetUpdateInfo();
            }
            _updateTempFiles.FileWatch();
            // Assigned after FileWatch is started; the action sets the state to Aailable and
            // reloads the update info, without a prompt.
            _updateTempFiles.UpdateCheckAction = new FileWatcherAction(() =>
            {
                DesktopUpdateState = DesktopState.Aailable;
                DownloadInfo = UpdateTempFiles.GetUpdateInfo();
            });
            InitializeCommands();
            // A check asked by the program (at start with /noprogress, from settings) goes to the updater with its parameter.
            CalneVio.Common.Commands.ApplicationCommands.CheckForUpdatesCommand.RegisterCommand(new CommandBase(p => UpdateTempFiles.BBLinkCheckUpdate(p as string)));
        }

        private void DownloadDesktopUpdate(UpdateDwonloadInfo updateInfo)
        {
            // The state is set to Downloading before validation, so an empty file list passes
            // through Downloading to DownloadError.
            DesktopUpdateState = DesktopState.Downloading;
            if(updateInfo.FileInfoList == null || updateInfo.FileInfoList.Count == 0)
            {
                DesktopUpdateState = DesktopState.DownloadError;
                ShowAutoUpdateError();
                return;
            }
            // Only the first file in the list is used, both for download and for install.
            string localFile = UpdateDownload.UpdateFolderPath(updateInfo) + updateInfo.FileInfoList[0].LocalName;
            // A file already present with a valid signature skips the download and goes straight
            // to install.
            if(File.Exists(localFile) && UpdateDownload.VerifyFileSignature(localFile))
            {
                LogService.Logger.InfoFormat("Installer ({0}) existed, and signature check ok.", localFile);
                DesktopUpdateState = DesktopState.InstallReady;
                InstallDesktopUpdate(updateInfo);
                return;
            }
            UpdateDownload download = new UpdateDownload(updateInfo);
            bool cancelled = false;
            DesktopUpdateDownloadProgress.ToastDescription = Language.DesktopUpdateDownloadToastDes;
            // Cancelling only sets a flag; the download is stopped on the next progress event, so
            // no cancel happens if no further progress arrives.
            DesktopUpdateDownloadProgress.CancelCommand = new CommandBase(p =>
            {
                cancelled = true;
            });
            download.DownloadProgressChanged += progress =>
                                                    {
                                                        if(cancelled)
                                                        {
                                                            download.CancelDownload();
                                                            return;
                                                        }
                                                        // Percentage is on a 0–100 scale and the progress
                                                        // model takes a fraction: 45 becomes 0.45.
                                                        DesktopUpdateDownloadProgress.ProgressPercentage = progress.Percentage/100d;
                                                    };
            download.DownloadComplete += args =>
                                             {
                                                 if(args.ErrorOccurred)
                                                 {
                                                     UpdateTempFiles.CleanDownloadFiles();
                                                     // A cancelled download ends in DownloadReady, which
                                                     // ShowAutoUpdateError passes over, so cancelling
                                                     // shows no error dialog and leaves the update ready
                                                     // to download again. Only a real failure gives
                                                     // DownloadError and the dialog.
                                                     DesktopUpdateState = cancelled ? DesktopState.DownloadReady : DesktopState.DownloadError;
                                                     ShowAutoUpdateError();
                                                 }
                                                 else
                                                 {
                                                     DesktopUpdateState = DesktopState.InstallReady;
                                                     InstallDesktopUpdate(updateInfo);
                                                 }
                                             };
            // Returns without waiting for the download to finish; the handlers above carry out the
            // next steps.
            download.DownloadUpdate();
        }

        private void InstallDesktopUpdate(UpdateDwonloadInfo updateInfo)
        {
            DesktopUpdateState = DesktopState.Installing;
            if(updateInfo.FileInfoList != null && updateInfo.FileInfoList.Count > 0)
            {
                var localFile = UpdateDownload.UpdateFolderPath(updateInfo) + updateInfo.FileInfoList[0].LocalName;
                // The signature is checked again here even when DownloadDesktopUpdate already
                // checked it, so every install path verifies the file immediately before running
                // it.
                if(UpdateDownload.VerifyFileSignature(localFile))
                {
                    UpdateTempFiles.CleanWatchFiles();
                    // The working directory is the update folder, the same folder the installer
                    // file is taken from.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = localFile,
                        WorkingDirectory = UpdateDownload.UpdateFolderPath(updateInfo)
                    });
                    MainWindow mainWindow = App.Resolver.Resolve<MainWindow>();
                    // The main window is closed after the installer starts.
                    mainWindow.Close();
                }
                else
                {
                    LogService.Logger.ErrorFormat("Installer ({0}) signature check failed.", localFile);
                    DesktopUpdateState = DesktopState.InstallError;
                    ShowAutoUpdateError();
                }
            }
            else
            {
                // No file list means there is nothing to install, which is handled as an install
                // error.
                DesktopUpdateState = DesktopState.InstallError;
                ShowAutoUpdateError();
            }
        }
    }
}
