/*
 * Drives the install progress page. ActivateView subscribes to the engine's events, shrinks the
 * window, waits until no conflicting application is running and then runs StartAction. When the
 * plan succeeds, OnPlanComplete starts Apply. The execute and cache events update the bound
 * Progress and ProgressMessage and record failures and per-package results. OnApplyComplete then
 * sends the desktop report and switches the owner to the error or finish view. DeactivateView
 * removes the same handlers and restores the window size. InstallTerminology and PackageStateSet
 * are read only when engine events arrive, so they have to be set before Apply completes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;

namespace Bootstrapper.Views
{
    /// <summary>
    /// ActivateView and DeactivateView must be paired. Each activation adds every handler once and
    /// only deactivation removes them, so activating twice in a row makes each handler run twice.
    /// </summary>
    public class ProgressViewVM : ExplicitViewModelBase, IView
    {
        /// <summary>
        /// Signature of StartAction, a parameterless callback run once the process check passes.
        /// </summary>
        public delegate void StartActionFn();

        //--------------------------------------------------------------------------
        #region | Constructors | 

        public ProgressViewVM(MainWindowVM owner, BootstrapperApplication ba)
        {
            m_owner = owner;
            m_bootstrapper = ba;

            // The view binds to this instance, so changes to Progress and ProgressMessage reach
            // the UI through RaisePropertyChanged.
            m_view = new ProgressViewV();
            m_view.DataContext = this;

            // Created once per instance and not cleared on activation, so results from an earlier
            // apply stay in the map.
            m_retCodes = new Dictionary<string, Result>();
        }

        #endregion

        //--------------------------------------------------------------------------
        #region | Members | 
        public override object View
        {
            get { return m_view; }
        }

        public int Progress
        {
            get
            {
                return m_progress;
            }
            set
            {
                // Equal values are skipped, so a repeated percentage raises no change
                // notification.
                if (m_progress == value) return;
                m_progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        public string ProgressMessage
        {
            get
            {
                return m_progressMessage;
            }
            set
            {
                if (m_progressMessage == value) return;
                m_progressMessage = value;
                RaisePropertyChanged("ProgressMessage");
            }
        }

        /// <summary>
        /// Run at the end of ActivateView when set. A cancelled process check returns before
        /// reaching it.
        /// </summary>
        public StartActionFn StartAction { get; set; }

        /// <summary>
        /// True selects the installing text and false the uninstalling text. The value is also
        /// copied to the error view when apply completes.
        /// </summary>
        public bool InstallTerminology { get; set; }
        /// <summary>
        /// Passed to DesktopReporter. When it is null, the report carries no package fields.
        /// </summary>
        public PackageStateSet PackageStateSet { get; set; }
        #endregion

        //--------------------------------------------------------------------------
        #region | Code | 

        public void ActivateView()
        {
            // Only the acquire failure is reset on activation. The captured error id and message
            // keep any values from a previous run.
            m_failedAcquireResult = 0;

            m_bootstrapper.Progress += new EventHandler<ProgressEventArgs>(OnProgress);
            m_bootstrapper.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(OnApplyComplete);
            m_bootstrapper.PlanComplete += new EventHandler<PlanCompleteEventArgs>(OnPlanComplete);
            m_bootstrapper.CacheBegin += new EventHandler<CacheBeginEventArgs>(OnCacheBegin);
            m_bootstrapper.Error += new EventHandler<ErrorEventArgs>(OnError);
            m_bootstrapper.ExecuteProgress += new EventHandler<ExecuteProgressEventArgs>(OnExecuteProgress);
            m_bootstrapper.ExecuteMsiMessage += new EventHandler<ExecuteMsiMessageEventArgs>(OnExecuteMsiMessage);
            m_bootstrapper.ExecutePackageComplete += new EventHandler<ExecutePackageCompleteEventArgs>(OnExecutePackageComplete);
            m_bootstrapper.CachePackageComplete += new EventHandler<CachePackageCompleteEventArgs>(OnCachePackageComplete);

            // Compact size for the progress page; DeactivateView restores 800 by 500.
            m_owner.DesiredWidth = 410;
            m_owner.DesiredHeight = 130;

            // Loops until nothing conflicting is running or the user cancels. Each Retry scans the
            // processes again and, if a match remains, shows the prompt again.
            while (true)
            {
                // Check for any running GallaVia processes, give user a chance to shut them down, or
                // to forcibly cancel the install
                ProcessCheckResult result = DoRunningProcessCheck();
                if (result == ProcessCheckResult.Retry)        // Try again, user has (maybe) exited apps
                    continue;
                else if (result == ProcessCheckResult.Continue)  // Nothing conflicting is running, we're ready to install
                    break;
                else if (result == ProcessCheckResult.Cancel)     // Bail out right away, no cleanup
                {
                    // Returns before StartAction, so the engine work is never started. The
                    // handlers stay attached until DeactivateView.
                    m_owner.ErrorView.SetError(Strings.Error_Cancelled, "", 0);
                    m_owner.SetView(m_owner.ErrorView);
                    return;
                }
            }

            if (StartAction != null) StartAction();
        }

        public void DeactivateView()
        {
            // Removing a newly created delegate works because delegates compare equal when their
            // target and method match, so each line removes the handler added in ActivateView.
            m_bootstrapper.Progress -= new EventHandler<ProgressEventArgs>(OnProgress);
            m_bootstrapper.ApplyComplete -= new EventHandler<ApplyCompleteEventArgs>(OnApplyComplete);
            m_bootstrapper.PlanComplete -= new EventHandler<PlanCompleteEventArgs>(OnPlanComplete);
            m_bootstrapper.CacheBegin -= new EventHandler<CacheBeginEventArgs>(OnCacheBegin);
            m_bootstrapper.Error -= new EventHandler<ErrorEventArgs>(OnError);
            m_bootstrapper.ExecuteProgress -= new EventHandler<ExecuteProgressEventArgs>(OnExecuteProgress);
            m_bootstrapper.ExecuteMsiMessage -= new EventHandler<ExecuteMsiMessageEventArgs>(OnExecuteMsiMessage);
            m_bootstrapper.ExecutePackageComplete -= new EventHandler<ExecutePackageCompleteEventArgs>(OnExecutePackageComplete);
            m_bootstrapper.CachePackageComplete -= new EventHandler<CachePackageCompleteEventArgs>(OnCachePackageComplete);

            m_owner.DesiredWidth = 800;
            m_owner.DesiredHeight = 500;
        }

        private enum ProcessCheckResult
        {
            Retry,
            Continue,
            Cancel,
        }

        /// <summary>
        /// Returns Continue when no matching process is running. Otherwise it prompts with the
        /// display names found: OK gives Retry and Cancel gives Cancel.
        /// </summary>
        private ProcessCheckResult DoRunningProcessCheck()
        {
            // Used as a set keyed by display name, so blend.exe and webviewer.exe both map to one
            // entry and that name is listed once.
            Dictionary<string, bool> runningSubprocesses = new Dictionary<string, bool>();
            Process[] procs = Process.GetProcesses();
            int currentProcId = Process.GetCurrentProcess().Id;
            foreach (Process proc in procs)
            {
                // Never check this process
                if (proc.Id == currentProcId)
                    continue;

                // Reading MainModule throws for processes this one can't open, and the catch skips
                // such processes.
                try
                {
                    // Matching is a case-insensitive substring test on the main module's full
                    // path, so a path that contains both substrings anywhere matches.
                    if (proc.MainModule.FileName.ToLower().Contains("gallavia") &&
                        proc.MainModule.FileName.ToLower().Contains("blend.exe"))
                        runningSubprocesses[Strings.PackageName_Blend] = true;

                    if (proc.MainModule.FileName.ToLower().Contains("gallavia") &&
                        proc.MainModule.FileName.ToLower().Contains("webviewer.exe"))
                        runningSubprocesses[Strings.PackageName_Blend] = true;

                    if (proc.MainModule.FileName.ToLower().Contains("gallavialink.exe"))
                        runningSubprocesses[Strings.PackageName_Link] = true;
                }
                catch (Exception)
                {
                    // This is OK - we can't do a lot if we can't get the name of the module and/or filename,
                    // so we just blindly pass along Ok
                }
            }

            if (runningSubprocesses.Count > 0)
            {
                StringBuilder message = new StringBuilder();
                // The prompt is the intro line followed by each name indented by four spaces.
                // Choosing OK only leads to another scan.
                message.AppendLine(Strings.CloseApplicationPrompt_Message);
                foreach (KeyValuePair<string, bool> process in runningSubprocesses)
                    message.AppendLine("    " + process.Key);

                MessageBoxResult result = MessageBox.Show(App.AppWindow, message.ToString(), Strings.MainCaption,
                    MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                    return ProcessCheckResult.Cancel;
                else
                    return ProcessCheckResult.Retry;
            }

            return ProcessCheckResult.Continue;
        }

        //
        // Somewhat nonintuitively, the ERROR event will fire before EXECUTE_MSI_MESSAGE in the event of
        // an error. These captured data values *precede* the return codes given to the APPLY_COMPLETE
        // message - e.g. if the apply-complete-event tells us that the install failed, we should already
        // know about it.
        //
        int m_capturedErrorId = 0;
        /// <summary>
        /// Set by OnError. OnApplyComplete uses it as detail text and as the fallback summary.
        /// </summary>
        string m_capturedErrorMessage;
        /// <summary>
        /// Nonzero status of a failed cache step. OnApplyComplete checks it only when no error id
        /// was captured.
        /// </summary>
        int m_failedAcquireResult = 0;

        /// <summary>
        /// Later errors overwrite earlier ones, so the last reported error is the one shown.
        /// </summary>
        private void OnError(object sender, ErrorEventArgs e)
        {
            m_capturedErrorMessage = e.ErrorMessage;
            m_capturedErrorId = e.ErrorCode;
            return;
        }

        private void OnProgress(object sender, ProgressEventArgs e)
        {
        }

        void OnCacheBegin(object sender, CacheBeginEventArgs e)
        {
            ProgressMessage = Strings.Progress_Acquiring;
        }

        private void OnCachePackageComplete(object sender, CachePackageCompleteEventArgs e)
        {
            // A zero status never clears an earlier failure, so one failed package keeps the
            // acquire error until the next activation.
            if (e.Status != 0)
                m_failedAcquireResult = e.Status;
        }

        void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            Progress = e.OverallPercentage;
        }

        void OnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            // The chosen string is a format with one placeholder for the package name. Package ids
            // not listed below leave the message unchanged.
            string message = InstallTerminology ? Strings.Progress_Installing : Strings.Progress_Uninstalling;
            switch (e.PackageId)
            {
                case "PKG_DRIVERS":
                case "PKG_DRIVERS32":
                case "PKG_COMM":
                    // The communication package shares the drivers display name.
                    ProgressMessage = String.Format(message, Strings.PackageName_Drivers);
                    break;

                case "PKG_LINK":
                    ProgressMessage = String.Format(message, Strings.PackageName_Link);
                    break;

                case "PKG_BLEND":
                    ProgressMessage = String.Format(message, Strings.PackageName_Blend);
                    break;
            }
        }

        /// <summary>
        /// Sends the report before choosing a view, then checks in this fixed order: engine Result
        /// Error, a captured installer error id, a failed acquire, three specific status codes, any
        /// other nonzero status, and finally success. Only the first matching branch sets a view.
        /// For example, status 0 with a captured id of 1500 shows the other-install text even
        /// though the status reports success.
        /// </summary>
        public void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            m_bootstrapper.Engine.Log(LogLevel.Standard, "APPLY COMPLETE");

            // This is an unbelievably bad habit, but it * could * save us because the desktop reporting
            // objects aren't using any WinForms constructs AND it might outlive us, so nothing will happen
            // when we exit
            if (m_bootstrapper != null)
            {
                m_bootstrapper.Engine.Log(LogLevel.Standard, "Doign desktop reporting");
                // DoDesktopReporting builds the report from m_retCodes on this thread, so later
                // changes to the map don't reach it. Only the HTTP post is queued.
                DesktopReporter dr = new DesktopReporter(m_bootstrapper.Command.Action == LaunchAction.Uninstall, m_retCodes, this.PackageStateSet);
                dr.DoDesktopReporting();

                m_bootstrapper.Engine.Log(LogLevel.Standard, "Apply complete::: Result:" + e.Result + ", Status:"
                    + e.Status + " restart:" + e.Restart);
            }

            m_owner.ErrorView.InstallTerminology = InstallTerminology;

            // Launch might have failed; show  error view
            if (e.Result == Result.Error)
            {
                // The engine failed as a whole. The summary is left empty, and the captured
                // message and id go in as detail.
                m_owner.ErrorView.SetError("", m_capturedErrorMessage, m_capturedErrorId);
                m_owner.SetView(m_owner.ErrorView);
            }

            // Installer error events
            else if (m_capturedErrorId != 0)       // Never unset after a failed install, so we can show this message
            {

                string messageText = "";
                // Known installer codes get a fixed summary text while the raw message stays as
                // detail. Any other id uses the raw message for both.
                switch (m_capturedErrorId)
                {
                    case 1301:       // Cannot create shortcut
                    case 1304:       // Cannot overwrite file
                    case 1606:       // Not accessible field
                        messageText = Strings.Error_Copying;
                        break;
                    case 1500:      // Another install in progress
                        messageText = Strings.Error_OtherInstallRunning;
                        break;
                    case 1601:      // Insufficient disk space (install part)
                    case 1605:     // Missing uninstall reference - insufficient disk space (uninstall part)
                        messageText = Strings.Error_InsufficientDiskSpace;
                        break;
                    case 1604:      // downgrades, who'd have thought
                        messageText = Strings.Error_NewerProduct;
                        break;
                    case 1602:     // They cancelled in one of the sub-installers
                        messageText = Strings.Error_Cancelled;
                        break;
                    case 350:      // Reboot required
                        messageText = Strings.Error_RebootWasRequired;
                        break;
                    default:
                        messageText = m_capturedErrorMessage;
                        break;
                }

                m_owner.ErrorView.SetError(messageText, m_capturedErrorMessage, m_capturedErrorId);
                m_owner.SetView(m_owner.ErrorView);
            }
            else if (m_failedAcquireResult != 0)
            {
                // An acquire failure has no captured message, so only the fixed text and the cache
                // status are shown.
                m_owner.ErrorView.SetError(Strings.Error_InstallerAcquireFailed, "", m_failedAcquireResult);
                m_owner.SetView(m_owner.ErrorView);
            }

            // ... and some generic stuff
            else if (e.Status == -2147023358)  // Install cancelled
            {
                m_owner.ErrorView.SetError(Strings.Error_Cancelled, "", e.Status);
                m_owner.SetView(m_owner.ErrorView);
            }
            else if (e.Status == -2147023589 || e.Status == -2147024891)
            {
                m_owner.ErrorView.SetError(Strings.Error_InsufficientPrivileges, "", e.Status);
                m_owner.SetView(m_owner.ErrorView);
            }
            else if (e.Status == -2147023278)
            {
                m_owner.ErrorView.SetError(Strings.Error_OtherInstallRunning, "", e.Status);
                m_owner.SetView(m_owner.ErrorView);
            }
            else if (e.Status != 0)
            {
                // The summary is the captured message, which is null when OnError never fired.
                m_owner.ErrorView.SetError(m_capturedErrorMessage, "", e.Status);
                m_owner.SetView(m_owner.ErrorView);
            }

            // No error
            else
            {
                // Any restart value other than None marks a restart as required on the finish
                // view.
                m_owner.FinishView.RestartRequired = e.Restart != ApplyRestart.None;
                m_owner.SetView(m_owner.FinishView);
            }
        }

        void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // A non-negative status means success, so Apply starts directly from the plan event,
            // with IntPtr.Zero as the window handle. A negative status shows the error view with
            // only its code.
            if (e.Status >= 0)
            {
                m_bootstrapper.Engine.Apply(IntPtr.Zero);
            }
            else
            {
                m_owner.ErrorView.SetError("", "", e.Status);
                m_owner.SetView(m_owner.ErrorView);
            }
        }

        void OnExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            // Keys are engine package ids, which DesktopReporter looks up as PKG_BLEND, PKG_LINK,
            // PKG_DRIVERS32, PKG_DRIVERS and PKG_COMM.
            m_retCodes[e.PackageId] = e.Result; // the last result of a package that completes again (rollback, retry)
        }

        #endregion

        //--------------------------------------------------------------------------
        #region | Variables | 

        ProgressViewV m_view;
        int m_progress;
        string m_progressMessage;

        Dictionary<string, Result> m_retCodes;

        MainWindowVM m_owner;
        /// <summary>
        /// Engine events and Apply go through this reference, and OnApplyComplete also reads the
        /// launch action from it.
        /// </summary>
        BootstrapperApplication m_bootstrapper;

        #endregion
    }
}
