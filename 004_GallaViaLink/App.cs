using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using log4net;
using Microsoft.Practices.Prism.Events;
using Microsoft.Win32;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Events;
using CalneVio.Common.Extensions;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Commands;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Constants;
using CalneVio.Common.Constants.LanguageCodes;
using CalneVio.Common.Utils;
using CalneVio.Services.Configuration;
using CalneVio.Services.Logging;
using CalneVio.Services.Tasks;
using CalneVio.Services.WindowState;
using CalneVio.Shell.Resources;
using CalneVio.Shell.Views;
using Unity;

using OperatingSystem = Torrora.Common.Utilities.OperatingSystem;

namespace CalneVio.Shell
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The Win32 SW_RESTORE value for ShowWindowAsync; it restores a minimized window to its
        /// normal size.
        /// </summary>
        private const int SwRestore = 9;
        /// <summary>
        /// The desktop helper process name
        /// </summary>
        private const string DesktopHelperProcessName = "JaltaDex.Helper";
        private const string TranscoderProcessName = "Torrora.Transcoder";

        /// <summary>
        /// These values are read from the registry once and cached; a null or zero result is cached
        /// too.
        /// </summary>
        private static string _productVariantName = null;

        private static bool _isVariantNameSet;
        private static int _desktopBundleNumber = 0;
        private static bool _isDesktopBundleNumberSet;
        private UiLagMonitor _uiLagMonitor;

        /// <summary>
        /// The boot strapper for the Prism based application
        /// </summary>
        private Bootstrapper _bootStrapper;

        /// <summary>
        /// The named mutexes are held in fields so they stay open for the life of the process and
        /// later starts can see them.
        /// </summary>
        private Mutex _mutexGlobal;
        private Mutex _mutexLocal;

        public static IUnityContainer Resolver { get; private set; }

        /// <summary>
        /// Null on development builds, when the registry entries are missing, or when this program
        /// does not run from the registered directory.
        /// </summary>
        public static string ProductVariantName
        {
            get
            {
                if (!_isVariantNameSet)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    Version version = assembly.GetName().Version;

                    // Only set the variant if this is not a dev machine.
                    if (version.Major != 0 && version.MinorRevision != 0)
                    {
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\ZalroLia\Common\Installations"))
                        {
                            if (key != null)
                            {
                                using (RegistryKey subKey = key.OpenSubKey("Desktop 10"))
                                {
                                    if (subKey != null)
                                    {
                                        string directory = subKey.GetValue("Directory", null) as string;
                                        string variantName = subKey.GetValue("ProductVariant", null) as string;

                                        if ((directory != null) && (variantName != null))
                                        {
                                            // The paths match without regard to case or a trailing
                                            // backslash; for example, "C:\App\" matches "c:\app".
                                            string fullDirectoryPath = Path.GetDirectoryName(assembly.Location).TrimEnd('\\');
                                            if (String.Compare(fullDirectoryPath, directory.TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                // We lucked out :) Variant found
                                                _productVariantName = variantName;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    _isVariantNameSet = true;
                }

                return _productVariantName;
            }
        }

        public static int DesktopBundleNumber
        {
            get
            {
                // Any failure, including a BundleNumber value that is not a DWORD and so fails the
                // cast, leaves 0. The attempt is cached either way.
                if (!_isDesktopBundleNumberSet)
                {
                    try
                    {
                        int povDate = 0;
                        RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\ZalroLia\Common\Installations");
                        if (key != null)
                        {
                            RegistryKey subKey = key.OpenSubKey("Desktop 10");
                            if (subKey != null)
                            {
                                povDate = (int)subKey.GetValue("BundleNumber", 0);
                                subKey.Close();
                            }
                            key.Close();
                        }
                        _desktopBundleNumber = povDate;
                    }
                    catch (Exception)
                    {
                        // don't care
                    }

                    _isDesktopBundleNumberSet = true;
                }

                return _desktopBundleNumber;
            }
        }

        /// <summary>
        /// Shows the window when the application is already running.
        /// </summary>
        /// <param name="hWnd">Window handle.</param>
        /// <param name="cmdShow">Command show.</param>
        /// <returns>
        /// true if the window was previously visible; false if the window was previously hidden.
        /// </returns>
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        /// <summary>
        /// Sets the foreground window.
        /// </summary>
        /// <param name="hWnd">Window handle.</param>
        /// <returns>
        /// true if the window was brought to the foreground; otherwise false.
        /// </returns>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Determines whether the given flag was passed on the command line.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.StartupEventArgs"/> instance containing the command line arguments.</param>
        /// <param name="flag">The flag name without the leading dash.</param>
        private static bool IsFlagSet(StartupEventArgs e, string flag)
        {
            if (e.Args.Length > 0)
            {
                // Only an exact, case-sensitive "-flag" matches; "/flag" or "-FLAG" do not.
                return e.Args.FirstOrDefault(s => s == "-" + flag) != null;
            }

            return false;
        }

        /// <value><c>true</c> if this instance is vista or higher; otherwise, <c>false</c>.</value>
        private static bool IsVistaOrHigher
        {
            get
            {
#pragma warning disable 612,618
                // Any OS value other than XP and Server 2003 counts as Vista or higher, including
                // values not listed.
                if (SystemEnvironment.Instance.OsVersion != OperatingSystem.WindowsXP && SystemEnvironment.Instance.OsVersion != OperatingSystem.WindowsServer2003)
#pragma warning restore 612,618
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Kills a process if there is one.
        /// </summary>
        /// <param name="processname"></param>
        /// <returns>Returns true if a process was killed, false if there was no instance of the process or an error occurred.</returns>
        private static bool KillProcess(string processname)
        {
            // Returns false when no process is found and true only when every kill succeeded. One
            // failed kill does not stop the others.
            var processes = UacHelper.GetProcessesByNameEx(processname);
            if (processes.Length == 0)
                return false;
            bool killed = true;
            foreach (var p in processes)
            {
                try
                {
                    p.Kill();
                }
                catch (Exception)
                {
                    killed = false; // the others are still ended
                }
            }
            return killed;
        }

        /// <summary>
        /// Handles the Startup event of the Application.
        /// </summary>
        /// <param name="e">The instance containing the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();

            // The splash is not closed automatically; both start paths below close it explicitly.
            SplashScreen splashScreen = new SplashScreen(executingAssembly, "../Resources/DTM_logo_400x400.png");
            splashScreen.Show(false);

            SetDllDirectory("");

            string fullPath = executingAssembly.Location;
            // The working directory becomes the program's folder, so the relative config file name
            // used in InitializeLoggingService resolves there.
            string path = fullPath.Substring(0, fullPath.LastIndexOf("\\"));
            Directory.SetCurrentDirectory(path);

            // Let base class do its job.
            base.OnStartup(e);

            bool createdNew;
            bool globalMutexCreated;
            var securitySettings = new MutexSecurity();
            // S-1-1-0 is the Everyone SID, so a start in another user's session can open the same
            // global mutex.
            var rule = new MutexAccessRule(new SecurityIdentifier("S-1-1-0"), MutexRights.FullControl, AccessControlType.Allow);
            securitySettings.AddAccessRule(rule);
            _mutexGlobal = new Mutex(false, @"Global\CalneVio10", out globalMutexCreated, securitySettings);
            _mutexLocal = new Mutex(false, "CalneVio10", out createdNew);
            // Global mutex existing but local one new means the program runs in another session,
            // so only a message is shown. Both existing means it runs in this session, so that
            // instance is woken and brought forward.
            if (globalMutexCreated == false)
            {
                if (createdNew)
                {
                    DesktopMessageBoxViewModel viewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                    DesktopDialogWindow messageBoxDlg = new DesktopDialogWindow(viewModel);
                    viewModel.Image = "/CalneVio.Common;component/Resources/dialog_warning_24x24.png";
                    viewModel.Title = Language.ProductName;
                    viewModel.MessageText = Language.AppRunningHeader;
                    viewModel.ExplanationText = Language.AppRunning;
                    messageBoxDlg.ShowDialog();
                }
                else
                {
                    using (DisposableList<Process> processList = ProcessHelper.GetProcessesByName(Assembly.GetExecutingAssembly().GetName().Name))
                    {
                        foreach (Process process in processList)
                        {
                            // The event name must match the one in ListenForWakeUp; both are built
                            // from Current.ToString().
                            EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, Current.ToString());
                            eventWaitHandle.Set();
                            eventWaitHandle.Close();
                            IntPtr mWindow = process.MainWindowHandle;
                            if (ShowWindowAsync(mWindow, SwRestore))
                            {
                                SetForegroundWindow(mWindow);
                            }
                        }
                    }
                }
                // The second start exits before any service, log or bootstrapper is set up.
                Shutdown();
                return;
            }

            // The COM servers are stopped when their elevation does not match this process; the
            // KillProcess results are not checked.
            bool restartProcesses = false;
            if (IsVistaOrHigher)
            {
                // ok all OS after xp.
                restartProcesses = false;
                var processElevated = UacHelper.IsCurrentProcessElevated;
                LogService.Logger.InfoFormat("Process elevated: {0}", processElevated);

                // do we need to restart them?
                const string peerManagerId = "peermanager";
                const string deviceManagerId = "rimdevicemanager";
                if (!UacHelper.IsCOMServerElevationCompatible(deviceManagerId))
                {
                    LogService.Logger.InfoFormat("{0} running under incompatible elevation level", deviceManagerId);
                    restartProcesses = true;
                }
                if (!UacHelper.IsCOMServerElevationCompatible(peerManagerId))
                {
                    LogService.Logger.InfoFormat("{0} running under incompatible elevation level", peerManagerId);
                    restartProcesses = true;
                }

                if (restartProcesses)
                {
                    LogService.Logger.InfoFormat("Stopping existing rdm and peermanager instances.");
                    KillProcess("peermanager");
                    KillProcess("rimdevicemanager");
                }
            }
            // Every window renders in software unless -enablehwa is passed. The handler is
            // registered with handledEventsToo, so it runs even when Loaded was already handled.
            if (!IsFlagSet(e, "enablehwa"))
            {
                EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent,
                                                  new RoutedEventHandler((s, evt) =>
                                                                             {
                                                                                 Window w = evt.OriginalSource as Window;
                                                                                 if (w != null)
                                                                                 {
                                                                                     w.SetRenderMode(RenderMode.SoftwareOnly);
                                                                                 }
                                                                             }), true);
            }

            bool formatError = false;

            // formatError, which blocks the start below, can only be set while the current culture
            // is named en-US.
            if (CultureInfo.CurrentCulture.Name == "en-US")
            {
                CultureInfo englishFormat = CultureInfo.GetCultureInfo("en-US");
                if (!englishFormat.IsReadOnly)
                {
                    englishFormat.NumberFormat.NumberDecimalSeparator = ".";
                    englishFormat.NumberFormat.NumberGroupSeparator = ",";
                    englishFormat.NumberFormat.NegativeSign = "-";
                }
                else
                {
                    formatError = (((englishFormat.NumberFormat.NumberDecimalSeparator != ".") ||
                                    (englishFormat.NumberFormat.NumberGroupSeparator != ",")) ||
                                   (englishFormat.NumberFormat.NegativeSign != "-"));
                }
            }
            // Register the WPF LanguageProperty that will do for the Locale what CurrentUICulture
            // does for the text elements.  The point of doing this is so that all the WPF languages use
            // the CurrentCulture instead of the system so we display  button localized.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                                                      new FrameworkPropertyMetadata(
                                                          XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            // By default the current culture is the one set by the user in regional and language settings. Get this cultureinfo.
            // This is required by the desktop diagnostics system which uses this to dispaly localized information to the user.
            // so we will overwrite the current culture to the installer language and sue this as the global culture for the application.
            UserRegionalLanguageInfo.RegionalLanguageInfo = Thread.CurrentThread.CurrentCulture;

            // Set up the Installer Language Culture
            CultureInfo info;
            // The LanguageProperty override above uses the user's culture as it was before it is
            // replaced here by the installer language.
            int installerPrimaryLanguageID = RegistryManager.GetInstallerPrimaryLanguageID();
            // An installer language ID that is not a defined InstallerLanguageCodes value falls
            // back to en-US.
            if (Enum.IsDefined(typeof(InstallerLanguageCodes), installerPrimaryLanguageID))
            {
                // Set up the Culture based on the parameter
                info = new CultureInfo(installerPrimaryLanguageID);
            }
            else
            {
                info = new CultureInfo("en-US");
            }
            // Digits are shown as stored, never replaced with native digit shapes.
            info.NumberFormat.DigitSubstitution = DigitShapes.None;

            // Set up the thread for localization
            Thread.CurrentThread.CurrentCulture = info;
            Thread.CurrentThread.CurrentUICulture = info;
            // Both resource classes get the same culture; the MyVideos folder name below is read
            // from the second one, so it must be set first.
            Language.Culture = info;
            // The language class is a duplicate of the one in common. Init it here too.
            CalneVio.Common.Resources.Language.Culture = info;
            //Initialize the MyVideos Folder Name appropriately
            SpecialFolders.MyVideosFolderHardcoded = CalneVio.Common.Resources.Language.MyVideosFolder;

            //Launch the application based on whether or not we are in an unsupported region setting
            if (!formatError)
            {
                //startup the application
                //Create the Bootstrapper class and run it
                
                _bootStrapper = new Bootstrapper();
                // Resolver must be set before InitializePlatformServices, which registers services
                // into it, and before Run.
                Resolver = _bootStrapper.Container;
                DesktopApplication.Resolver = Resolver;

                InitializePlatformServices(executingAssembly);
                // The background task starts on its own thread while the bootstrapper runs, so its
                // steps must not depend on the bootstrap having finished.
                PerformBackgroundInitializationTask();

                _bootStrapper.Run();

                MainWindow mainWindow = Resolver.Resolve<MainWindow>();
                // Invoke is synchronous, so ApplicationInitializedEvent has been published before
                // the splash closes and the window shows.
                mainWindow.Dispatcher.Invoke((Action)(() =>
                {
                    IEventAggregator eventAggregator = Resolver.Resolve<IEventAggregator>();
                    eventAggregator.GetEvent<ApplicationInitializedEvent>().Publish(VoidType.Instance);
                }));

                splashScreen.Close(TimeSpan.Zero);

                mainWindow.Closed += MainWindowClosed;
                ListenForWakeUp(mainWindow);

                var args = Environment.GetCommandLineArgs();
                // Environment.GetCommandLineArgs puts the executable at index 0, so /minimize is
                // honoured only as the first real argument.
                if (args.Length > 1 && args[1] == "/minimize")
                {
                    bool minimized = SimpleConfiguration.GetSetting<bool>(Resolver, "ApplicationOptions", ConfigurationLevel.User, "MinimizeToTray", false);
                    if (minimized)
                    {
                        // Minimized to tray when that user setting is on, otherwise shown
                        // minimized on the taskbar.
                        InternalCommands.MinimizeToTrayCommand.Execute(null);
                    }
                    else
                    {
                        mainWindow.Show();
                        mainWindow.WindowState = WindowState.Minimized;
                    }
                }
                else
                {
                    mainWindow.Show();
                }

                // Detect and log performance issues.
                _uiLagMonitor = null;
#pragma warning disable 219
                bool uiMonitorActive = false;
#pragma warning restore 219
                uiMonitorActive = IsFlagSet(e, "enablelagmonitor");
                // The lag monitor runs only with -enablelagmonitor and is created and started
                // through the UI dispatcher.
                if (uiMonitorActive)
                {
                    mainWindow.Dispatcher.Invoke(new Action(() =>
                        {
                            _uiLagMonitor = new UiLagMonitor(mainWindow.Dispatcher);
                            _uiLagMonitor.Start();
                        }));
                }
            }
            else
            {
                splashScreen.Close(TimeSpan.Zero);

                //"The application did not start because this computer's regional format is not supported.  The format needs to be specified as English(United States)";
                System.Windows.MessageBox.Show(Language.RegionalFormatError, Language.ProductName, MessageBoxButton.OK, MessageBoxImage.Hand);

                // On this path no bootstrapper, services or main window are created.
                return;
            }
        }

        /// <summary>
        /// A keep-log value of 0 keeps every file, -1 means 30 days, and any other value is the
        /// number of days. Files that cannot be deleted are skipped.
        /// </summary>
        private static void CleanLogs()
        {
            int keepLogDays = RegistryManager.GetKeepLog();
            if (keepLogDays != 0)
            {
                if (keepLogDays == -1)
                {
                    // Cannot delete log files - but we can limit this to 30 days
                    keepLogDays = 30;
                }

                LogFileSource[] logSources = new LogFileSource[]
                    {
                        new LogFileSource(ConstantFolders.ApplicationData.OriginalPath, "environment.xml", keepLogDays),
                        new LogFileSource(Environment.GetEnvironmentVariable("TEMP"), "Loader*.log", keepLogDays),
                        new LogFileSource(Environment.GetEnvironmentVariable("TEMP"), "BB10_Desktop.log", keepLogDays),
                        new LogFileSource(ConstantFolders.LogFileLocation.OriginalPath, "*.log*", keepLogDays),
                        new LogFileSource(ConstantFolders.OldLogFileLocation.OriginalPath, "*.log*", keepLogDays),
                        new LogFileSource(ConstantFolders.ApplicationData.OriginalPath, "DesktopManager.jpg", keepLogDays),
                        new LogFileSource(ConstantFolders.OldIntellisyncPath, "*.log", keepLogDays)
                    };

                // Create the list of sources of logs
                var logList = new List<LogFileSource>(logSources);

                foreach (LogFileSource source in logList)
                {
                    foreach (FileInfo fileInfo in source.GetLogFiles(DateTime.Now))
                    {
                        try
                        {
                            File.Delete(fileInfo.FullName);
                        }
                        catch (Exception)
                        {
                            // Can't use it
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every process found under the transcoder name is killed; failures are ignored.
        /// </summary>
        private void CleanupZombieProcesses()
        {
            using (var processList = ProcessHelper.GetProcessesByName(TranscoderProcessName))
            {
                foreach (Process process in processList)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception)
                    {
                        // Can't do anything
                    }
                }
            }
        }

        /// <summary>
        /// Shows the main window whenever another start of the program signals the wake-up event.
        /// </summary>
        private void ListenForWakeUp(Window mainWindow)
        {
            // Auto-reset, so each Set from a second start releases one wait. Several Sets made
            // before the wait resumes may count as one.
            var wakeUp = new EventWaitHandle(false, EventResetMode.AutoReset, Current.ToString());
            // WaitOne without a timeout returns only true, so the loop lasts for the life of the
            // process. IsBackground lets the process exit anyway.
            var thread = new Thread(() =>
            {
                while (wakeUp.WaitOne())
                {
                    // The window belongs to the UI thread, so it is only touched through its
                    // dispatcher.
                    mainWindow.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        mainWindow.Show();
                        if (mainWindow.WindowState == WindowState.Minimized)
                        {
                            mainWindow.WindowState = WindowState.Normal;
                        }
                        mainWindow.Activate();
                    }));
                }
            }) { IsBackground = true, Name = "Wake-up" };
            thread.Start();
        }

        private void MainWindowClosed(object sender, EventArgs e)
        {
            // IsExiting is set before the exit commands run. The exiting dialog stays up while
            // they run synchronously on the UI thread and is closed afterwards.
            DesktopApplication.IsExiting = true;
            var exiting = new ViewModel.DesktopExitingViewModel();
            new DesktopDialogWindow(exiting).Show();
            ApplicationCommands.ApplicationExiting.Execute(null);
            ApplicationCommands.ApplicationDispose.Execute(null);
            exiting.CloseView();

            if (_uiLagMonitor != null)
            {
                _uiLagMonitor.Stop();
                _uiLagMonitor = null;
            }
        }

        /// <summary>
        /// Initializes the platform services.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        private void InitializePlatformServices(Assembly assembly)
        {
            // Logging is set up after the working directory has been changed in OnStartup, because
            // its config file path is relative.
            DesktopDiagnosticsReporter.InitializeDesktopDiagnosticReporter();
            InitializeLoggingService(assembly);
            InitializeConfigurationManager();
            InitializeWindowStateService();
        }

        /// <summary>
        /// Initializes the window state service.
        /// </summary>
        private void InitializeWindowStateService()
        {
            IWindowStateService windowStateService = new WindowStateService(Resolver);
            Resolver.RegisterInstance(windowStateService);
        }

        /// <summary>
        /// Performs the background initialization task.
        /// </summary>
        private void PerformBackgroundInitializationTask()
        {
            // One operation on one thread at the lowest priority cleans logs, kills leftover
            // transcoders, starts the helper and runs a silent update check, in that order.
            TaskDeprecated task = new TaskDeprecated("Background_Initialization");
            task.AddOperation(new Operation(() =>
            {
                // Clean logs the first time the shell's loaded and launch
                CleanLogs();
                CleanupZombieProcesses();
                EnsureHelperIsRunning();
                // Silently check to see if updates are available for Desktop
                ApplicationCommands.CheckForUpdatesCommand.Execute("/noprogress");
            }));
            task.RunOnNewThread(ThreadPriority.Lowest);
        }

        /// <summary>
        /// Ensures the helper is running.
        /// </summary>
        private static void EnsureHelperIsRunning()
        {
            // The helper is started only when none is running for this user. It is launched from
            // the entry assembly's folder with "/dts".
            if (!ProcessHelper.IsProcessRunningForThisUser(DesktopHelperProcessName))
            {
                string dirName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string transcoderLocation = Path.Combine(dirName, "JaltaDex.Helper.exe");
                LogService.Logger.InfoFormat("Didn't find {0}, launching from: {1}",DesktopHelperProcessName,transcoderLocation);
                Process.Start(transcoderLocation, "/dts");
            }
            else
            {
                LogService.Logger.InfoFormat("Found {0} already running for this user",DesktopHelperProcessName);
            }
        }
        

        /// <summary>
        /// Initializes the logging service.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        private static void InitializeLoggingService(Assembly assembly)
        {
            // Initialize the Logging Service
            string configurationFile = assembly.GetName().Name + ".exe.config";
            // The relative config file name resolves against the working directory set in
            // OnStartup.
            PlatformLogService.Initialize(new FilePath(Path.GetFullPath(configurationFile)), ConstantFolders.LogFileLocation);

            // Write the log header information out
            LogService.Logger.InfoFormat(LogId.Lifetime, "Application Started");
            LogService.Logger.InfoFormat(LogId.Environment, "Commandline: {0}", Environment.CommandLine);
            LogService.Logger.InfoFormat(LogId.Environment, "JaltaDex.exe Version: {0} Bundle: {1}", Assembly.GetExecutingAssembly().GetName().Version.ToString(), DesktopBundleNumber.ToString());
            LogService.Logger.InfoFormat(LogId.Environment, "Product Installation Variant: {0}", ProductVariantName ?? "none");

            LogService.Logger.InfoFormat(LogId.Environment, "OS Version: {0} [{1}] {2}", Torrora.Common.Utilities.SystemEnvironment.Instance.OsVersion, Environment.OSVersion.VersionString, Utilities.IsWow64Process ? "[x64]" : "");
            LogService.Logger.InfoFormat(LogId.Environment, "CLR Version: {0}", Environment.Version);
            LogService.Logger.InfoFormat(LogId.Environment, "AppLoader Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.Desktop));
            LogService.Logger.InfoFormat(LogId.Environment, "Device Manager Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.DeviceManager));
            LogService.Logger.InfoFormat(LogId.Environment, "BBDevMgr Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.BBDevMgr));
            LogService.Logger.InfoFormat(LogId.Environment, "Serial USB Driver Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.SerialUsb));
            LogService.Logger.InfoFormat(LogId.Environment, "USB Driver Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.BBUSB));
            LogService.Logger.InfoFormat(LogId.Environment, "PlayBook RNDIS Driver Interface: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.BBRNDIS));
        }

        /// <summary>
        /// Initializes the configuration manager.
        /// </summary>
        private static void InitializeConfigurationManager()
        {
            //Create the ConfigurationManager and store it into the container first since the ConfigurationService constructor depends on it.
            var confManager = new ConfigurationManager();
            Resolver.RegisterInstance(confManager);
            //Now Create the ConfigurationService and store it into the container.
            ConfigurationService confService = new ConfigurationService(confManager, ConstantFolders.ApplicationData);
            Resolver.RegisterInstance(confService);

            // Loaded only after both objects are registered in the container.
            confService.LoadConfiguration();
        }

        /// <summary>
        /// Posts a probe to the UI dispatcher after each idle period of TimeoutPeriod. If the probe
        /// is not handled within TimeoutUiResponse, it logs the UI thread's stack. For example,
        /// with a stall of 6 s it logs once at 2.5 s, waits 5 s more, and logs the completion at 6
        /// s.
        /// </summary>
        private class UiLagMonitor
        {
            private readonly ManualResetEvent _eventMessageHandled;
            private readonly ManualResetEvent _eventStop;
            private readonly Thread _thread;
            private readonly Dispatcher _uiDispatcher;
            private const int TimeoutUiResponse = 2500;
            private const int TimeoutPeriod = 1000;

            internal UiLagMonitor(Dispatcher uiDispatcher)
            {
                _thread = new Thread(ThreadProc);
                _thread.Name = "UI Lag Monitor";
                _eventStop = new ManualResetEvent(false);
                _eventMessageHandled = new ManualResetEvent(false);
                _uiDispatcher = uiDispatcher;
            }

            private void ThreadProc()
            {
                var waitHandles = new WaitHandle[] { _eventStop, _eventMessageHandled };
                // A timeout of 0 makes the first wait time out at once, so the first probe is
                // posted immediately.
                int timeout = 0;
                DateTime dateStarted = DateTime.MinValue;
                bool monitored = false;
                bool warned = false;

                double sampleTotal = 0;
                long sampleCount = 0;

                while (true)
                {
#pragma warning disable 612,618
                    var eventIndex = WaitHandle.WaitAny(waitHandles, timeout);
#pragma warning restore 612,618

                    if (eventIndex == 0)
                    {
                        // we need to exit
                        break;
                    }

                    // Only the probe sets _eventMessageHandled, so this branch always follows a
                    // probe and dateStarted is set.
                    if (eventIndex == 1)
                    {
                        // UI message processed by dispatcher
                        _eventMessageHandled.Reset();

                        // restore to short timeout
                        var dateCompleted = DateTime.Now;
                        var delta = dateCompleted.Subtract(dateStarted);
                        sampleTotal += delta.TotalMilliseconds;
                        sampleCount++;
                        monitored = false;
                        // After a warning, the next probe is posted at once instead of after the
                        // idle period.
                        timeout = warned ? 0 : TimeoutPeriod; 
                        if (warned)
                        {
                            LogService.Logger.ErrorFormat("UI Lag Complete. Delay: {0} Samples: {1} Average: {2}", delta.TotalMilliseconds, sampleCount, sampleTotal / sampleCount);
                        }
                        warned = false;

                    }
                    else if (eventIndex == WaitHandle.WaitTimeout)
                    {
                        if (monitored)
                        {
                            // this means WaitAny timed out after a Begin Invoke. UI message did not complete processing in TimeoutUiResponse
                            // signal the event to trigger logic to capture stack trace
                            var dateOverdue = DateTime.Now;

                            var delta = dateOverdue.Subtract(dateStarted);

                            // The StackTrace(Thread, bool) constructor needs the target thread
                            // suspended; it is resumed straight after so the UI keeps running.
                            _uiDispatcher.Thread.Suspend();

                            var stack = new StackTrace(_uiDispatcher.Thread, false);

                            _uiDispatcher.Thread.Resume();

                            LogService.Logger.ErrorFormat("UI Lag Detected. Delay: {0} Samples: {1} Average: {2} Callstack: {3} ", delta.TotalMilliseconds, sampleCount, sampleTotal / sampleCount, stack);

                            // extend timeout period for grace period
                            timeout *= 2;
                            // The next wait doubles, 2500 to 5000 to 10000 ms, so a long stall is
                            // not logged over and over.
                            warned = true;

                        }
                        else
                        {
                            warned = false;
                            monitored = true;
                            timeout = TimeoutUiResponse;
                            // The event is reset before posting, so only this probe's handling can
                            // end the wait.
                            _eventMessageHandled.Reset();
                            dateStarted = DateTime.Now;
                            _uiDispatcher.BeginInvoke(new Action(() => _eventMessageHandled.Set()));
                        }
                    }
                }
            }

            /// <summary>
            /// Starts this instance.
            /// </summary>
            internal void Start()
            {
                // The thread is a foreground thread, so Stop must be called, as MainWindowClosed
                // does, or it keeps the process alive.
                _thread.Start();
            }

            /// <summary>
            /// Stops this instance.
            /// </summary>
            internal void Stop()
            {
                // Only signals; the loop leaves at its next wait, and the thread is not joined.
                _eventStop.Set();
            }
        }
    }

    /// <summary>
    /// Gets the log4net logger.
    /// </summary>
    internal static class LogService
    {
        // ReSharper disable InconsistentNaming
        /// <summary>
        /// The logger that represents the Application Core log.
        /// </summary>
        internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.Shell");
        // ReSharper restore InconsistentNaming
    }

    internal static class LogId
    {
        public static uint Lifetime = 1;
        public static uint Environment = 2;
    }
}
