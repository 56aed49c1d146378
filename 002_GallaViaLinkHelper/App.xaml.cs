/*
 * Starts the helper process by fixing the working directory, building the Unity container through
 * DesktopHelperBootstrapper, registering one shared TrayIconService, starting logging and
 * diagnostics, then running the bootstrapper and showing the hidden window it created. The
 * container is exposed as the static Resolver. The order in OnStartup matters because the shell
 * window built during Run resolves TrayIconService from that container.
 */
namespace CalneVioHelper
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows;

    using log4net;

    using Microsoft.Practices.Prism;
    using Unity;

    using Torrora.Common.Filesystem;
    using Torrora.Common.Utilities;
    using CalneVio.Common.Constants;
    using CalneVio.Common.Utils;
    using CalneVio.Services.Logging;
    using CalneVio.Services.WindowState;

    /// <summary>
    ///   Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const string DesktopLogFileName = "DesktopHelper";
        private const string ExceptionLogFileName = "CalneVioHelper.Exception";
        private const string UsageLogFileName = "DesktopHelperUsage";
        private DesktopHelperBootstrapper _bootstrapper;
        private TrayIconService _trayIconService;
        /// <summary>
        /// Built from the assembly name, so an assembly named Foo gives Foo.exe.config; being
        /// relative, it resolves against the current directory set in OnStartup.
        /// </summary>
        private readonly string _configurationFileName = string.Format("{0}.exe.config", Assembly.GetExecutingAssembly().GetName().Name);

        /// <summary>
        ///   Gets resolver of the application.
        /// </summary>
        public static IUnityContainer Resolver { get; private set; }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Application.Startup"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.StartupEventArgs"/> that contains the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Passing an empty string removes the current directory from the Win32 DLL search
            // order for later native loads.
            SetDllDirectory(string.Empty);
            var appDirectory = new FilePath(Assembly.GetExecutingAssembly().Location).Parent.NativePath;
            // Must precede InitializeLoggingService, which turns the relative configuration file
            // name into a full path against this directory.
            Directory.SetCurrentDirectory(appDirectory);
            _bootstrapper = new DesktopHelperBootstrapper();
            Resolver = _bootstrapper.Container;
            _trayIconService = new TrayIconService(Resolver);
            // Registered before Run because the shell window and its controller resolve
            // TrayIconService during Run, and both must receive this same instance.
            Resolver.RegisterInstance(_trayIconService);

            InitializeLoggingService();

            DesktopDiagnosticsReporter.InitializeDesktopDiagnosticReporter();
            _bootstrapper.Run();
            // Yields the window that registered itself in the container from its own constructor
            // when Run created the shell.
            var desktopHelperHiddenWindow = Resolver.Resolve<DesktopHelperHiddenWindow>();
            desktopHelperHiddenWindow.Show();
            base.OnStartup(e);
        }

        private void InitializeLoggingService()
        {
            // Initialize has to run before the logger below is used for the startup and
            // environment entries.
            PlatformLogService.Initialize(new FilePath(Path.GetFullPath(_configurationFileName)), ConstantFolders.LogFileLocation, DesktopLogFileName, UsageLogFileName, ExceptionLogFileName);
            LogService.Logger.InfoFormat(LogId.Lifetime, "Application Started");
            LogService.Logger.InfoFormat(LogId.Environment, "Commandline: {0}", Environment.CommandLine);
            LogService.Logger.InfoFormat(LogId.Environment, "CalneVioHelper.exe Version: {0}", Assembly.GetExecutingAssembly().GetName().Version);
            // The [x64] tag is appended only when Utilities.IsWow64Process is true.
            LogService.Logger.InfoFormat(LogId.Environment, "OS Version: {0} [{1}] {2}", SystemEnvironment.Instance.OsVersion, Environment.OSVersion.VersionString, Utilities.IsWow64Process ? "[x64]" : string.Empty);
            LogService.Logger.InfoFormat(LogId.Environment, "CLR Version: {0}", Environment.Version);
            LogService.Logger.InfoFormat(LogId.Environment, "AppLoader Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.Desktop));
            LogService.Logger.InfoFormat(LogId.Environment, "Device Manager Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.DeviceManager));
            LogService.Logger.InfoFormat(LogId.Environment, "BBDevMgr Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.BBDevMgr));
            LogService.Logger.InfoFormat(LogId.Environment, "Serial USB Driver Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.SerialUsb));
            LogService.Logger.InfoFormat(LogId.Environment, "USB Driver Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.BBUSB));
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);
    }

    static class LogService
    {
        internal static ILog Logger = PlatformLogService.GetLogger("CalneVioHelper");
    }

    static class LogId
    {
        /// <summary>
        /// Category ids passed as the first argument of each InfoFormat call in
        /// InitializeLoggingService.
        /// </summary>
        public static uint Lifetime = 0x00000001;
        public static uint Environment = 0x00000002;
    }
}
