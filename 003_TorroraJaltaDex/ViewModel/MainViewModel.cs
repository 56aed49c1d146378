/*
 * Runs the update as a state machine. Model events, commands and the program itself set
 * UpdateState, which always goes through the captured dispatcher. SetUpdateState then ignores
 * repeats and performs each state's step: checking, handing the update over through
 * UpdateTempFiles, downloading, installing on a pool thread, or opening a view. Only one view
 * window is open at a time, because ShowView closes the previous one. Installing disables the
 * commands and cancels later update checks.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using CalneVio.AutoUpdate.Common;
using CalneVio.AutoUpdate.Model;
using CalneVio.AutoUpdate.Resources;
using CalneVio.AutoUpdate.View;
using CalneVio.Common;

namespace CalneVio.AutoUpdate.ViewModel
{
    /// <summary>
    /// Drives the update from the state it is set to: it checks, hands the update over to the desktop
    /// program, downloads, installs, and opens the view of each state.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        private readonly AutoUpdateModel _model;
        private readonly Dispatcher _dispatcher;
        private UpdateStateEnum _updateState;
        private UpdateInfo _updateInfo;
        private Window _view;
        /// <summary>
        /// Set when the user asks for the update, so a download that finishes later goes straight
        /// into Install instead of showing the offer again.
        /// </summary>
        private bool _installRequested;
        /// <summary>
        /// Tells a failed download that was cancelled by the user apart from a real download error.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// Whether the no-update and check-error views may open; false for silent checks.
        /// </summary>
        private bool _showCheckResult;

        public event PropertyChangedEventHandler PropertyChanged;

        public MainViewModel(AutoUpdateModel model)
        {
            _model = model;
            // Captures the constructing thread's dispatcher, so the model must be built on the UI
            // thread; every state change is then run there.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _model.UpdateAvailable += info =>
            {
                _updateInfo = info;
                // A skipped update is treated as no update, so nothing opens unless the check
                // result was asked for.
                UpdateState = info.Skipped ? UpdateStateEnum.UPDATE_UNAVAILABLE : UpdateStateEnum.UPDATE_AVAILABLE;
            };
            _model.UpdateNotAvailable += (s, e) => UpdateState = UpdateStateEnum.UPDATE_UNAVAILABLE;
            _model.ErrorGettingUpdate += (s, e) => UpdateState = UpdateStateEnum.ERROR_GETTING_UPDATE;
            _model.ErrorDownloadingUpdate += (s, e) => UpdateState = UpdateStateEnum.ERROR_DOWNLOADING_UPDATE;
            _model.ErrorDiskFull += (s, e) => UpdateState = UpdateStateEnum.ERROR_DISK_FULL;
            // SetInstalling touches CommandManager, so these handlers wrap it in OnUIThread; the
            // plain state setters marshal themselves.
            _model.ErrorAnotherVersionInstalled += (s, e) => OnUIThread(() => { SetInstalling(false); UpdateState = UpdateStateEnum.ERROR_ANOTHER_VERSION_INSTALLED; });
            _model.ErrorInstallerRunning += (s, e) => OnUIThread(() => { SetInstalling(false); ShowView(new ErrorInstallerRunningView()); });
            _model.StartInstall += (s, e) =>
            {
                // A resumed update: its version and description come from the update being processed.
                UpdateDwonloadInfo resumed = _model.GetUpdateDownloadInfo();
                _updateInfo = new UpdateInfo { Version = resumed.Version, Description = resumed.Description };
                OnPropertyChanged("UpdateInfo");
                // Entering the downloaded state hands the update over, then installs it if the
                // user already asked or otherwise shows the offer.
                UpdateState = UpdateStateEnum.UPDATE_DWONLOADED;
            };
            _model.DownloadProgressChanged += progress => OnUIThread(() => { DownloadProgress = progress; OnPropertyChanged("DownloadProgress"); });
            _model.DownloadComplete += args => OnUIThread(() =>
            {
                if (!args.ErrorOccurred)
                {
                    UpdateState = UpdateStateEnum.UPDATE_DWONLOADED;
                }
                else if (_updateState == UpdateStateEnum.UPDATE_DOWNLOADING)
                {
                    UpdateState = _cancelled ? UpdateStateEnum.UPDATE_INITIAL : UpdateStateEnum.ERROR_DOWNLOADING_UPDATE;
                }
            });
            _model.InstallProgressChanged += progress => OnUIThread(() => { InstallProgress = progress.Progress; OnPropertyChanged("InstallProgress"); });
            _model.InstallComplete += args => OnUIThread(() =>
            {
                SetInstalling(false);
                // On failure the state stays downloaded, so GetUpdateCommand can start the install
                // again.
                if (args.ErrorOccurred)
                {
                    ErrorMessage = Language.InstallerErrorHeader;
                    OnPropertyChanged("ErrorMessage");
                }
                else
                {
                    UpdateTempFiles.CleanWatchFiles();
                    UpdateState = UpdateStateEnum.UPDATE_INITIAL;
                    ShowView(new UpdateCompleteView());
                }
            });

            // The state decides the step: a downloaded update installs at once, while an available
            // one starts downloading and installs when it finishes, through _installRequested.
            GetUpdateCommand = new CommandBase(p =>
            {
                _installRequested = true;
                if (_updateState == UpdateStateEnum.UPDATE_DWONLOADED)
                {
                    Install();
                }
                else
                {
                    UpdateState = UpdateStateEnum.UPDATE_DOWNLOADING;
                }
            }, p => !Installing && (_updateState == UpdateStateEnum.UPDATE_AVAILABLE || _updateState == UpdateStateEnum.UPDATE_DWONLOADED));
            UpdateLaterCommand = new CommandBase(p =>
            {
                // Only a downloaded update is deferred through the model; the state is left as it
                // is.
                if (_updateState == UpdateStateEnum.UPDATE_DWONLOADED)
                {
                    _model.CloseLater();
                }
                CloseView();
            }, p => !Installing);
            SkipUpdateCommand = new CommandBase(p =>
            {
                _model.SkipUpdate();
                UpdateState = UpdateStateEnum.UPDATE_INITIAL;
                CloseView();
            }, p => !Installing);
            // Has no can-execute rule, so it stays usable during an install. It cancels what is
            // running and closes the view either way.
            CancelCommand = new CommandBase(p =>
            {
                if (Installing)
                {
                    _model.CancelInstall();
                }
                else if (_updateState == UpdateStateEnum.UPDATE_DOWNLOADING)
                {
                    _cancelled = true;
                    _model.CancelDownload();
                }
                CloseView();
            });
            CloseCommand = new CommandBase(p => CloseView());
        }

        public UpdateStateEnum UpdateState
        {
            get { return _updateState; }
            // The set may be queued when called off the UI thread, so reading the property right
            // afterwards can still return the old state.
            set { OnUIThread(() => SetUpdateState(value)); }
        }

        public UpdateInfo UpdateInfo
        {
            get { return _updateInfo; }
        }

        public DownloadProgress DownloadProgress { get; private set; }
        public int InstallProgress { get; private set; }
        public bool Installing { get; private set; }
        public string ErrorMessage { get; private set; }

        public ICommand GetUpdateCommand { get; private set; }
        public ICommand UpdateLaterCommand { get; private set; }
        public ICommand SkipUpdateCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }

        private void SetUpdateState(UpdateStateEnum value)
        {
            if (value == UpdateStateEnum.UPDATE_CHECKING)
            {
                // The updater's own checks (at start, daily) and the desktop's /noprogress requests stay silent unless
                // they find an update; a request to see the result is answered by the views.
                bool requested = UpdateTempFiles.TakeCheckRequest();
                if (_updateState == UpdateStateEnum.UPDATE_DOWNLOADING || Installing)
                {
                    Logger.Log.Info("Update check asked while the update is under way; the update goes on.");
                    return;
                }
                // A requested check shows its result. An unrequested check during one already
                // running keeps the earlier choice; otherwise it turns showing off.
                _showCheckResult = requested || (_updateState == value && _showCheckResult);
            }
            // A repeated state starts nothing, so a second check while checking does not start
            // another one.
            if (_updateState == value)
            {
                return;
            }
            // Stored before the switch, so a state set inside it, such as downloading after
            // available, runs at once on this thread and sees this value.
            _updateState = value;
            Logger.Log.InfoFormat("Update state: {0}", value);
            OnPropertyChanged("UpdateState");

            switch (value)
            {
                case UpdateStateEnum.UPDATE_CHECKING:
                    // An install deferred earlier is continued instead of starting a new check.
                    if (UpdateInProgress())
                    {
                        _model.ContinuePendingInstall(UpdateDownloadType.None);
                    }
                    else
                    {
                        _model.CheckForUpdates();
                    }
                    break;
                case UpdateStateEnum.UPDATE_AVAILABLE:
                    // A fresh offer is not installed automatically, even with auto-download: the
                    // download ends in the offer view.
                    _installRequested = false;
                    if (!HandOver(false))
                    {
                        // The handover failure has already moved the state to an error view.
                        break;
                    }
                    if (_model.AutoUpdater != null && _model.AutoUpdater.AutoDownload)
                    {
                        UpdateState = UpdateStateEnum.UPDATE_DOWNLOADING;
                    }
                    else
                    {
                        ShowView(new MainWindowView());
                    }
                    break;
                case UpdateStateEnum.UPDATE_DOWNLOADING:
                    _cancelled = false;
                    _model.DownloadUpdate();
                    break;
                case UpdateStateEnum.UPDATE_DWONLOADED:
                    if (HandOver(true))
                    {
                        if (_installRequested)
                        {
                            Install();
                        }
                        else
                        {
                            ShowView(new MainWindowView());
                        }
                    }
                    break;
                case UpdateStateEnum.UPDATE_UNAVAILABLE:
                    if (_showCheckResult)
                    {
                        ShowView(new NoUpdatesAvailableView());
                    }
                    break;
                case UpdateStateEnum.ERROR_GETTING_UPDATE:
                    if (_showCheckResult)
                    {
                        ShowView(new ErrorGettingUpdateView());
                    }
                    break;
                case UpdateStateEnum.ERROR_DOWNLOADING_UPDATE:
                case UpdateStateEnum.ERROR_DISK_FULL:
                case UpdateStateEnum.ERROR_ANOTHER_VERSION_INSTALLED:
                case UpdateStateEnum.ERROR_CREATE_UPDATETEMP_FAILED:
                    // Disk-full and another-version errors have their own messages; a download
                    // error and a failed handover both show the connection message.
                    ErrorMessage = value == UpdateStateEnum.ERROR_DISK_FULL ? Language.DiskFullError
                        : value == UpdateStateEnum.ERROR_ANOTHER_VERSION_INSTALLED ? Language.InstallerAnotherVersionInstalledError
                        : Language.ConnectionError;
                    OnPropertyChanged("ErrorMessage");
                    ShowView(new MainWindowView());
                    break;
            }
        }

        // Hands the update over to the desktop program (UpdateTempFiles).
        private bool HandOver(bool downloaded)
        {
            UpdateDwonloadInfo info = _model.GetUpdateDownloadInfo();
            // Tells the reader of the handed-over info whether the file is already downloaded.
            info.Downloaded = downloaded;
            if (!UpdateTempFiles.SetUpdateInfo(info))
            {
                UpdateState = UpdateStateEnum.ERROR_CREATE_UPDATETEMP_FAILED;
                return false;
            }
            return true;
        }

        private void Install()
        {
            SetInstalling(true);
            ErrorMessage = null;
            OnPropertyChanged("ErrorMessage");
            // InstallUpdate runs off the UI thread; its progress and completion events come back
            // through OnUIThread.
            ThreadPool.QueueUserWorkItem(state => _model.InstallUpdate());
        }

        private void SetInstalling(bool installing)
        {
            Installing = installing;
            OnPropertyChanged("Installing");
            // Makes WPF re-run the commands' can-execute rules, which depend on Installing.
            CommandManager.InvalidateRequerySuggested();
        }

        // An install deferred with CloseLater() is continued at the next check.
        private static bool UpdateInProgress()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Example Vendor\\Example Suite\\DesktopAutoUpdate"))
            {
                // A missing key or value reads as false.
                return key != null && Convert.ToBoolean(key.GetValue("UpdateInProgress", false));
            }
        }

        private void ShowView(Window view)
        {
            // Closing first keeps at most one view window open.
            CloseView();
            _view = view;
            _view.DataContext = this;
            _view.Show();
        }

        private void CloseView()
        {
            // Does nothing when no view is open.
            if (_view != null)
            {
                _view.Close();
                _view = null;
            }
        }

        private void OnUIThread(Action action)
        {
            // Runs inline on the UI thread. Otherwise it is queued without waiting, so the caller
            // goes on before the action runs.
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
