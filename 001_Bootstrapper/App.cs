namespace Bootstrapper
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using System.Threading;
    using System.Globalization;
    using System.IO;
    using Microsoft.Win32;
    using StartupEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.StartupEventArgs;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public class App : BootstrapperApplication
    {
        #region Private Fields
        /// <summary>
        /// This is static so the event lambdas and the window can end the dispatcher loop started
        /// in Run.
        /// </summary>
        private static Dispatcher _bootstrapperDispatcher;
        private static MainWindow _appWindow = null;
        private static bool _cancelRequested = false;
        private static String _languageCodeIso;
        private int _exitCode;
        #endregion

        #region Properties
        public static Dispatcher BootstrapperDispatcher
        {
            get { return _bootstrapperDispatcher; }
            private set { _bootstrapperDispatcher = value; }
        }

        public static MainWindow AppWindow
        {
            get { return _appWindow; }
            set { _appWindow = value; }
        }

        public static bool CancelRequested
        {
            get { return _cancelRequested; }
            set { _cancelRequested = value; }
        }

        public static String LanguageCodeIso
        {
            get { return _languageCodeIso; }
            set { _languageCodeIso = value; }
        }
        #endregion
        
        #region Windows
        /// <summary>
        /// This function is for the full install case. It creates the main window
        /// and sets up the data context. Once the engine detect has completed,
        /// the displayed state is UIStart. Pressing install will trigger the
        /// state to go into UIProgress.
        /// </summary>
        private void DoMainWindow()
        {
            // Detect is started from the view model's bootstrapper before the window exists. The
            // window only shows its start state once detect completes.
            MainWindowVM mainVM = new MainWindowVM(this);
            mainVM.Bootstrapper.Engine.Detect();

            MainWindow windowMain = new MainWindow();
            AppWindow = windowMain;

            windowMain.DataContext = mainVM;
            windowMain.Closing += new System.ComponentModel.CancelEventHandler(mainVM.OnWindowClosing);

            // Closing the window ends the dispatcher loop started in RunUIInstaller. That lets Run
            // continue to Engine.Quit.
            windowMain.Closed += new EventHandler((sender, e) => BootstrapperDispatcher.InvokeShutdown()); 
            // This reads the UI culture that SetLanguage assigned, so HandleLanguage must already
            // have run.
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                windowMain.FlowDirection = FlowDirection.RightToLeft;
            }

            windowMain.Show();
        }

        /// <summary>
        /// Runs the UI-based installer. Only run this when the install (not maintenance)
        /// is desired, otherwise the uninstall state will be removed. In detect, a
        /// dependency list of installed updates is created. This will preselect the
        /// proper installation options when there are installed components. This can
        /// won't matter unless the number of update files in the Updates folder changes.
        /// In that event, automated updates always have checkbox enabled, so the
        /// desired/operation state for the packages always matches what's selected.
        /// </summary>
        private void RunUIInstaller()
        {
            DoMainWindow();

            // This blocks until the main window's Closed handler shuts the dispatcher down.
            Dispatcher.Run(); // main bootstrapper runs here      
        }

        /// <summary>
        /// Runs the silent installer. This funciton will detect, plan, and apply.
        /// This function can be run during install or maintenance mode, the command
        /// line will differentiate, and the proper action will take place.
        /// </summary>
        private void RunSilentInstaller()
        {
            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Running silent installer for action '" + Command.Action + "'");
            PackageStateSet packageState = new PackageStateSet();
            packageState.AttachToEngine(this);
            // This handler is attached before detect starts, so the apply status is always caught.
            // The status becomes the process exit code, and the shutdown releases the
            // Dispatcher.Run call in Run. The ApplyComplete logger hooked in
            // InitializeBootstrapper also fires for the same event.
            ApplyComplete += (s, e) => { _exitCode = e.Status; BootstrapperDispatcher.InvokeShutdown(); };
           
            packageState.PerformDetect(new Action(delegate()
            {
                // Uninstall goes straight to planning. It skips the out-of-date check and ignores
                // the install flags.
                if (Command.Action == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall)
                {
                    // in the case of uninstall, there is nothing we want to skip,
                    // all commands for all ticked packages (all, in this case), will be applied
                    DoSilentPlan();
                    return;
                }
                
                // Check if the setup exe needs to be upgraded
                if (packageState.InstallerOutOfDate)
                {
                    Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Installer is out of date, aborting install.");
                    _exitCode = -2147023258; // HRESULT of ERROR_PRODUCT_VERSION: a newer version is installed
                    BootstrapperDispatcher.InvokeShutdown();
                }
                else
                {
                    string[] args = Command.GetCommandLineArgs();
                    // These are exact, case-sensitive matches against whole arguments. A missing
                    // flag means false unless the lock-step check turns it on.
                    bool installLink = args.Contains("-installLink");
                    bool installBlend = args.Contains("-installBlend");
                    
                    // This may change either flag through ref, so the engine variables below must
                    // be written after it, or the plan would see the raw command-line choice.
                    packageState.HandleLockStepVersion(ref installLink, ref installBlend, Util.IsOldLinkInstalled());

                    // Util.IsOldLinkInstalled is called here a second time, and its result is
                    // stored as 1 or 0.
                    Engine.NumericVariables["ChkFixNCM"]     = Util.IsOldLinkInstalled() ? 1 : 0;
                        
                    // These values are written as 1 or 0, and only after the lock-step adjustment,
                    // so the plan sees the final choice.
                    Engine.NumericVariables["ChkInstallLink"]    = installLink ? 1 : 0;
                    Engine.NumericVariables["ChkInstallBlend"]   = installBlend ? 1 : 0;

                    DoSilentPlan();
                }
            }));
        }

        /// <summary>
        /// This function is responsible for planning work and applying the plan
        /// when running in silent mode. It occurs after the detect phase. When
        /// this function executes, plan may be called immediately, or it could
        /// be hooked to a BootstrapperApplication event and done after that event
        /// occurs. This applies if say, checking the dependency manager is needed.
        /// </summary>
        private void DoSilentPlan()
        {
            // Hook the event for plan done. The engine will now automatically
            // proceed to the compatible state.
            PlanComplete += new EventHandler<PlanCompleteEventArgs>((s, e) =>
                {
                    // A negative status is a failed HRESULT. Zero or a positive value goes on to
                    // Apply.
                    if (e.Status < 0)
                    {
                        // the plan failed: nothing is applied, and the failure is the exit code
                        _exitCode = e.Status;
                        BootstrapperDispatcher.InvokeShutdown();
                        return;
                    }
                    Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Running silent apply ");
                    // IntPtr.Zero means no parent window, which fits silent mode because no window
                    // exists.
                    Engine.Apply(IntPtr.Zero);
                });

            // Execute the plan action on the detect (default) State. This needs to be done after
            // defining the PlanComplete callback. The engine will execute plan for all packages.
            Engine.Plan(this.Command.Action);
        }
        #endregion


        /// <summary>
        /// This must run before the first engine call, so events raised during detect are logged.
        /// Apart from OnResolveSource and SystemShutdown, the handlers here only log.
        /// </summary>
        private void InitializeBootstrapper()
        {
            // occurs as first step when running elevated
            ResolveSource += new EventHandler<ResolveSourceEventArgs>(this.OnResolveSource);

            // Startup/Shutdown events
            Startup += new EventHandler<StartupEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## Startup"));
            Shutdown += new EventHandler<ShutdownEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## Shutdown"));
            // Every system shutdown notification is answered with Cancel.
            SystemShutdown += new EventHandler<SystemShutdownEventArgs>((s, e) => { Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## SystemShutdown"); e.Result = Result.Cancel; });

            // Detect events
            DetectBegin += new EventHandler<DetectBeginEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## DetectBegin"));
            DetectForwardCompatibleBundle += new EventHandler<DetectForwardCompatibleBundleEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## DetectForwardCompatibleBundle"));
            DetectUpdateBegin += new EventHandler<DetectUpdateBeginEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## DetectUpdateBegin"));
            DetectUpdateComplete += new EventHandler<DetectUpdateCompleteEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## DetectUpdateComplete"));
            DetectPriorBundle += new EventHandler<DetectPriorBundleEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## DetectPriorBundle - bundle:" + e.BundleId + ""));
            DetectRelatedBundle += new EventHandler<DetectRelatedBundleEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## DetectRelatedBundle"));
            DetectPackageBegin += new EventHandler<DetectPackageBeginEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## DetectPackageBegin"));
            DetectRelatedMsiPackage += new EventHandler<DetectRelatedMsiPackageEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## DetectRelatedMsiPackage - [pkgid:" + e.PackageId + "],[ProductCode:" + e.ProductCode + "],[Version:" + e.Version + "],[" + e.Operation + "]"));
            DetectTargetMsiPackage += new EventHandler<DetectTargetMsiPackageEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## DetectTargetMsiPackage"));
            DetectMsiFeature += new EventHandler<DetectMsiFeatureEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## DetectMsiFeature"));
            DetectPackageComplete += new EventHandler<DetectPackageCompleteEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## DetectPackageComplete - id:" + e.PackageId + " state:" + e.State));
            DetectComplete += new EventHandler<DetectCompleteEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## DetectComplete"));

            // Plan events
            PlanBegin += new EventHandler<PlanBeginEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## PlanBegin"));
            PlanRelatedBundle += new EventHandler<PlanRelatedBundleEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## PlanRelatedBundle"));
            PlanPackageBegin += new EventHandler<PlanPackageBeginEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## PlanPackageBegin"));
            PlanTargetMsiPackage += new EventHandler<PlanTargetMsiPackageEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## PlanTargetMsiPackage"));
            PlanMsiFeature += new EventHandler<PlanMsiFeatureEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## PlanMsiFeature"));
            PlanPackageComplete += new EventHandler<PlanPackageCompleteEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## PlanPackageComplete"));
            PlanComplete += new EventHandler<PlanCompleteEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## PlanComplete"));
            
            // Apply events
            ApplyBegin += new EventHandler<ApplyBeginEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## ApplyBegin"));
            Elevate += new EventHandler<ElevateEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## Elevate"));
            RegisterBegin += new EventHandler<RegisterBeginEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## RegisterBegin"));
            RegisterComplete += new EventHandler<RegisterCompleteEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## RegisterComplete"));
            UnregisterBegin += new EventHandler<UnregisterBeginEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## UnregisterBegin"));
            UnregisterComplete += new EventHandler<UnregisterCompleteEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## UnregisterComplete"));
            CacheBegin += new EventHandler<CacheBeginEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## CacheBegin"));
            CachePackageBegin += new EventHandler<CachePackageBeginEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## CachePackageBegin"));
            CacheAcquireBegin += new EventHandler<CacheAcquireBeginEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## CacheAcquireBegin"));
            ResolveSource += new EventHandler<ResolveSourceEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## ResolveSource"));
            CacheAcquireComplete += new EventHandler<CacheAcquireCompleteEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## CacheAcquireComplete -- [Status:" + e.Status + "][Result:" + e.Result + "][PayloadId:" + e.PayloadId + "]"));
            CacheVerifyBegin += new EventHandler<CacheVerifyBeginEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## CacheVerifyBegin"));
            CacheVerifyComplete += new EventHandler<CacheVerifyCompleteEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## CacheVerifyComplete"));
            CachePackageComplete += new EventHandler<CachePackageCompleteEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## CachePackageComplete -- [Status:" + e.Status + "][Result:" + e.Result + "][PackageId:" + e.PackageId + "]"));
            CacheComplete += new EventHandler<CacheCompleteEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## CacheComplete"));
            ExecuteBegin += new EventHandler<ExecuteBeginEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## ExecuteBegin"));
            ExecutePackageBegin += new EventHandler<ExecutePackageBeginEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## ExecutePackageBegin"));
            ExecutePatchTarget += new EventHandler<ExecutePatchTargetEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## ExecutePatchTarget"));
            // e.Data is joined with "|" so that all its entries fit in a single log line.
            Error += new EventHandler<Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## Error - [" + e.ErrorCode + "][" + e.ErrorMessage + "][" + e.ErrorType + "][" + e.PackageId + "][" + String.Join("|",e.Data) + "]"));
            Progress += new EventHandler<ProgressEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## Progress"));
            ExecuteMsiMessage += new EventHandler<ExecuteMsiMessageEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## ExecuteMsiMessage -- " + e.Message + " [Package:" + e.PackageId + "]"));
            ExecuteFilesInUse += new EventHandler<ExecuteFilesInUseEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## ExecuteFilesInUse"));
            ExecutePackageComplete += new EventHandler<ExecutePackageCompleteEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## ExecutePackageComplete - [Result:" + e.Result + ",Restart:" + e.Restart + ",PackageId:" + e.PackageId));
            ExecuteComplete += new EventHandler<ExecuteCompleteEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## ExecuteComplete"));
            RestartRequired += new EventHandler<RestartRequiredEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## RestartRequired"));
            ApplyComplete += new EventHandler<ApplyCompleteEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## ApplyComplete [Result:" + e.Result + ",Restart:" + e.Restart + ",Status:" + e.Status + "]"));
            ExecuteProgress += new EventHandler<ExecuteProgressEventArgs>((s, e) => Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "## ExecuteProgress - pkg:" + e.PackageId + ", " + e.ProgressPercentage + " - " + e.OverallPercentage));
         }


        /// <summary>
        /// Handle language-related things here. Some languages need special handling.
        /// For those, this function performs that job. Additionally, GUI install need
        /// a language selection screen, which is handled here.
        /// </summary>
        private String RunLanguageSelectionDialog()
        {
            DlgLanguageSelection dlgLanguageSelection = new DlgLanguageSelection();

            bool? bSuccess = dlgLanguageSelection.ShowDialog();

            // Both a null and a false dialog result count as a cancel.
            if (true != bSuccess)
            {
                CancelRequested = true;
                return String.Empty;
            }
           
            // The code returned here is parsed as an integer LCID in HandleLanguage. A non-numeric
            // code ends up as 1033.
            return dlgLanguageSelection.SelectedLanguage.Code;        
        }

        /// <summary>
        /// The LCID comes from the first source that gives a non-blank value. The order is the
        /// LanguageLCID engine variable, then PrimaryLangID under the Desktop 10 installation key,
        /// then the language dialog (UI mode only), and finally 1033.
        /// </summary>
        private void HandleLanguage(bool silent)
        {
            String languageLCIDStr = "";
            int languageLCID;
            RegistryKey gallaviaDesktopKey;
            Object primaryLanguageRegValue;
            if (Engine.StringVariables.Contains("LanguageLCID"))
                languageLCIDStr = Engine.StringVariables["LanguageLCID"];
            // Any registry failure is ignored, so the lookup simply falls through to the next
            // source.
            try
            {
                if (String.IsNullOrWhiteSpace(languageLCIDStr))
                {
                    gallaviaDesktopKey = Registry.LocalMachine.OpenSubKey("Software\\ZalroLia\\Common\\Installations\\Desktop 10");
                    if (gallaviaDesktopKey != null)
                    {
                        primaryLanguageRegValue = gallaviaDesktopKey.GetValue("PrimaryLangID");
                        if (primaryLanguageRegValue != null)
                        {
                            languageLCIDStr = primaryLanguageRegValue.ToString();                            
                        }
                        gallaviaDesktopKey.Close();
                    }
                }
            }
            catch (Exception){ }
            
            // Silent runs never show the dialog. With no variable and no registry value, they use
            // 1033.
            if (String.IsNullOrWhiteSpace(languageLCIDStr) &&
                !silent)
                languageLCIDStr = RunLanguageSelectionDialog();
            // A blank or non-numeric string becomes 1033. For example, "1031" gives 1031, while
            // "de" gives 1033.
            if (String.IsNullOrWhiteSpace(languageLCIDStr))
                languageLCID = 1033;
            else if(!int.TryParse(languageLCIDStr,out languageLCID))
                languageLCID = 1033;
            SetLanguage(languageLCID);
        }

        private void SetLanguage(int lcid)
        {
            // The chosen LCID is written back, so later engine steps see it even when it came from
            // the registry or the dialog.
            Engine.StringVariables["LanguageLCID"] = lcid.ToString();
            Strings.LoadStringsForLCID(lcid);

            // Need to have the language handled which Windows Installer path expects
            String languageCodeIso = "en";
            // An LCID with no case keeps "en", which differs from the "en_us" used for 1033. For
            // example, 2055 has no case here, so it gives "en".
            switch (lcid)
            {
                case 1025:// Arabic is supported
                    languageCodeIso = "ar";
                    break;
                case 1027:// Catalan is supported
                    languageCodeIso = "ca_es";
                    break;
                case 1028:// Taiwanese Chinese is supported
                    languageCodeIso = "zh_tw";
                    break;
                case 1029:// Czech is supported
                    languageCodeIso = "cs";
                    break;
                case 1030:// Danish is supported
                    languageCodeIso = "da_dk";
                    break;
                case 1031:// German is supported
                    languageCodeIso = "de";
                    break;
                case 1032: // Greek is supported
                    languageCodeIso = "el";
                    break;
                case 1033:// English is supported
                    languageCodeIso = "en_us";
                    break;
                case 1034:// Spanish is supported
                    languageCodeIso = "es";
                    break;
                case 1035:// Finnish is supported
                    languageCodeIso = "fi_fi";
                    break;
                case 1036: // French is supported
                    languageCodeIso = "fr";
                    break;
                case 1037:// Hebrew is supported
                    languageCodeIso = "he";
                    break;
                case 1038:// Hungarian is supported
                    languageCodeIso = "hu";
                    break;
                case 1040:// Italian is supported
                    languageCodeIso = "it";
                    break;
                case 1041:// Japanese is supported
                    languageCodeIso = "ja";
                    break;
                case 1042:// Korean is supported
                    languageCodeIso = "ko";
                    break;
                case 1043:// Dutch is supported
                    languageCodeIso = "nl";
                    break;
                case 1044:// Norwegian is supported
                    languageCodeIso = "nb_no";
                    break;
                case 1045:// Polish is supported
                    languageCodeIso = "pl";
                    break;
                case 1046:// Brazilian Portuguese is supported
                    languageCodeIso = "pt_br";
                    break;
                case 1048:// Romanian is supported
                    languageCodeIso = "ro_ro";
                    break;
                case 1049:// Russian is supported
                    languageCodeIso = "ru";
                    break;
                case 1050:// Hr Croatian is supported
                    languageCodeIso = "hr_hr";
                    break;
                case 1053:// Swedish is supported
                    languageCodeIso = "sv_se";
                    break;
                case 1054:// Thai is supported
                    languageCodeIso = "th_th";
                    break;
                case 1055:// Turkish is supported
                    languageCodeIso = "tr";
                    break;
                case 1057:// Indonesian is supported
                    languageCodeIso = "id";
                    break;
                case 1066:// Vietnamese is supported
                    languageCodeIso = "vi_vn";
                    break;
                case 1069:// Basque is supported
                    languageCodeIso = "eu_es";
                    break;
                case 1078:// Afrikaans is supported
                    languageCodeIso = "af_za";
                    break;
                case 1081:// Hindi is supported
                    languageCodeIso = "hi_in";
                    break;
                case 1086:// Malay is supported
                    languageCodeIso = "ms_my";
                    break;
                case 1110:// Galician is supported
                    languageCodeIso = "gl_es";
                    break;
                case 2052:// PRC Simplified Chinese is supported
                    languageCodeIso = "zh_cn";
                    break;
                case 2057:// British English is supported
                    languageCodeIso = "en_gb";
                    break;
                case 2070:// Portugese is supported
                    languageCodeIso = "pt";
                    break;
            }
            LanguageCodeIso = languageCodeIso;
            // The lcid must be a culture identifier the platform knows, or the CultureInfo
            // constructor throws. Nothing in this method catches that.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(lcid);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lcid);
        }

        /// <summary>
        /// Order matters here: the dispatcher is captured first, then handlers are hooked, then the
        /// language is set, and only then does an installer path start. Every path ends at
        /// Engine.Quit, and in the silent and UI paths only after the dispatcher loop has been shut
        /// down.
        /// </summary>
        protected override void Run()
        {
            bool bIsSilent;
            
            // This must be assigned before anything that can call
            // BootstrapperDispatcher.InvokeShutdown; the plan, apply and window-closed handlers
            // all depend on it.
            BootstrapperDispatcher = Dispatcher.CurrentDispatcher;

            InitializeBootstrapper();

            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, String.Format("Command.Display: {0} .Restart: {1} .Action: {2}", Command.Display, Command.Restart, Command.Action));

            // Passive, None and Embedded all count as silent, so none of them shows the language
            // dialog or a window. Any other display mode, including Full, runs the UI installer.
            bIsSilent = (Command.Display == Display.Passive) || (Command.Display == Display.None) || (Command.Display == Display.Embedded);
            HandleLanguage(bIsSilent);
            
            // When the language dialog is cancelled, neither installer runs and no dispatcher loop
            // starts. Engine.Quit then receives _exitCode still at its default of 0.
            if (CancelRequested)
            {
                // the language selection was cancelled
            }
            else if (bIsSilent)
            {
                RunSilentInstaller();
                // This blocks until one of the silent handlers calls InvokeShutdown:
                // ApplyComplete, a failed plan, or the out-of-date check.
                Dispatcher.Run(); // until apply completes
            }
            else
            {               
                RunUIInstaller();
            }
             
            // This is reached only after the dispatcher loop has ended, so _exitCode already holds
            // whatever the last handler stored.
            Engine.Quit(_exitCode);           
        }

        private void OnResolveSource(object sender, ResolveSourceEventArgs e)
        {
            // The result is changed only when the local file is missing and a download source
            // exists. Otherwise the engine's default result stands.
            if (!System.IO.File.Exists(e.LocalSource) && !String.IsNullOrEmpty(e.DownloadSource))
                e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Download;
        }
    }
}
