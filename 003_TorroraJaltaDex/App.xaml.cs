namespace CalneVio.AutoUpdate
{
    using System;
    using System.Windows;
    using CalneVio.AutoUpdate.Common;
    using CalneVio.AutoUpdate.Model;
    using CalneVio.AutoUpdate.ViewModel;
    using System.Threading;
    using System.IO;
    using System.Linq;
    using Torrora.Common.Filesystem;
    using CalneVio.Common.Constants;
    using Torrora.Common.Utilities;
    using System.Globalization;
    using CalneVio.Common.Constants.LanguageCodes;
    using System.Windows.Forms;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Application one instance safeguard mutex.
        /// </summary>
        private System.Threading.Mutex _mutex;

        /// <summary>
        /// Global temp files watcher
        /// </summary>
        private UpdateTempFiles _tempFile;

        /// <summary>
        /// Main window view model
        /// </summary>
        private MainViewModel _viewModel;

        /// <summary>
        /// The logic class of updater exe
        /// </summary>
        private AutoUpdater _updater;

        /// <summary>
        /// Configuration file name
        /// </summary>
        private readonly string ConfigurationFileName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".exe.config";

        #region Override

        /// <summary>
        /// Override parent's startup method(Entry point of the entire application.)
        /// </summary>
        /// <param name="e">passing argument</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            CultureInfo primaryCulture;

            //Set primary language's culture from registry
            int languageID = RegistryManager.GetInstallerPrimaryLanguageID();

            // Only language ids defined in InstallerLanguageCodes are used. Any other value falls
            // back to en-US.
            if (Enum.IsDefined(typeof(InstallerLanguageCodes), languageID))
            {
                primaryCulture = new CultureInfo(languageID);
            }
            else
            {
                //Backup language case
                primaryCulture = new CultureInfo("en-US");
            }

            // Culture is set only on the startup thread. Threads started later keep their own
            // defaults.
            System.Threading.Thread.CurrentThread.CurrentCulture = primaryCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = primaryCulture;

            //Log initialize
            Logger.Initialize(new FilePath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationFileName)));

            //Catch windows forms exception, because some of our dependencies is using winforms.
            System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);

            //Register unhandled exception handler
            AppDomain.CurrentDomain.UnhandledException += this.CurrentDomainUnhandledException;

            //Only run one instance
            if (!this.OnlyRunningInstance())
            {
                // Another instance already owns the mutex, so this one exits without building any
                // update state.
                this.Shutdown();
            }
            else
            {
                //Run view model to bind
                var viewModel = new AutoUpdateModel();

                this._viewModel = new MainViewModel(viewModel);
                this._updater = new AutoUpdater(this._viewModel);

                // The model and the updater refer to each other, so the updater is attached after
                // both exist.
                viewModel.AutoUpdater = this._updater;

                // Leftover watch files are cleared before watching starts, so a stale file does
                // not trigger a check.
                UpdateTempFiles.CleanWatchFiles();

                this._tempFile = new UpdateTempFiles(UpdateProcess.UPGRADE_PROCESS_NONE);
                _tempFile.FileWatch();

                this._tempFile.UpdateCheckAction = new FileWatcherAction(() =>
                {
                    // Watch files are cleared again on each trigger, so one request is handled
                    // once.
                    UpdateTempFiles.CleanWatchFiles();

                    //Set state to checking
                    this._viewModel.UpdateState = UpdateStateEnum.UPDATE_CHECKING;
                });

                // An update check starts immediately on launch, independent of the file watcher.
                this._viewModel.UpdateState = UpdateStateEnum.UPDATE_CHECKING;
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Unhandled Exception Handler to log in logfile
        /// </summary>
        /// <param name="sender">sender objec</param>
        /// <param name="e">unhandled exception event args</param>
        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logging only. The process still terminates after this handler returns.
            Logger.Log.Fatal("Fatal Error", (Exception)e.ExceptionObject);
        }

        #endregion

        /// <summary>
        /// Check if program can run multiple instance or not
        /// </summary>
        /// <returns>true if don't allow run multiple instance and application doesn't exist.</returns>
        private bool OnlyRunningInstance()
        {
            bool createdNew;
            // Named after the executing assembly and requested as initially owned. createdNew is
            // false when another process already holds the name. It is kept in a field so the
            // mutex lives as long as the application does.
            this._mutex = new System.Threading.Mutex(true, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, out createdNew);

            return createdNew;
        }
    }
}
