/*
 * Supplies the view models for the desktop settings screen, the exiting dialog and a busy box for
 * updating device characteristics. The settings view model exposes version and text properties and
 * wraps several commands. Bug reporting and device reload pass both execution and availability on
 * to commands owned elsewhere, while opening the log folder and closing are handled here. The
 * exiting dialog shows a spinner until CloseView is called. The busy box disables its first
 * button, runs a delayed device update on the thread pool, and aborts itself on the dispatcher
 * once the task completes.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Unity;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.Tasks;
using CalneVioHelper.Common;
using CalneVio.AutoUpdate;
using CalneVio.Common.Constants;
using CalneVio.Services.DeviceManager;
using CalneVio.Common.Dialogs;
using ApplicationCommands = CalneVio.Common.Commands.ApplicationCommands;
using CalneVio.Shell.Model;
using CalneVio.Shell.Resources;
using System.Windows.Controls;

namespace CalneVio.Shell.ViewModel
{
    #region Desktop Settings ViewModels

    public class DesktopSettingsViewModel : ApplicationContentViewModel
    {
        #region Properties

        public DeviceViewContentController ViewContentController { get; set; }

        /// <summary>
        /// Application options
        /// </summary>
        public ApplicationOptions ApplicationOptions { get; private set; }

        /// <summary>
        /// Application version
        /// </summary>
        public Version Version
        {
            // Reads the version of the assembly that contains this code, which is not necessarily
            // the process's entry assembly.
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        /// <summary>
        /// Text for the about section
        /// </summary>
        public virtual string AboutText
        {
            get { return String.Format(Language.SettingsAboutBBDesktopSoftware, Language.BBDesktopSoftware); }
        }

        /// <summary>
        /// Text for launching the software when the computer starts
        /// </summary>
        public virtual string AutoLaunchText
        {
            get { return String.Format(Language.AutoLaunch, Language.BBDesktopSoftware); }
        }
        #endregion Properties

        #region UI Commands & handlers

        public ICommand CreateDesktopLogCommand { get; private set; }

        public ICommand OpenLogsFolderCommand { get; private set; }

        public ICommand ForceReloadDevice { get; private set; }

        #endregion

        public ICommand CloseSettings { get; private set; }

        #region Methods

        /// <summary>
        /// Open the log directory for users to view log.
        /// </summary>
        private void OpenLogsFolderCommandExecute()
        {
            // Starts Explorer with the log folder path as its argument and returns without waiting
            // for it.
            Process.Start(new ProcessStartInfo()
                               {
                                   FileName = "explorer.exe",
                                   Arguments = (CalneVio.Common.Constants.ConstantFolders.DesktopLogFileLocation).ToString()
                               });
        }

        private void InitializeCommands()
        {
            // Ignores the command parameter and passes null to the shared report-bug command for
            // both Execute and CanExecute.
            CreateDesktopLogCommand = new CommandBase(p => ApplicationCommands.ReportBugCommand.Execute(null), p => ApplicationCommands.ReportBugCommand.CanExecute(null));
            OpenLogsFolderCommand = new CommandBase(p => OpenLogsFolderCommandExecute());
            // The lambdas read ViewContentController each time they run, so assigning a new
            // controller later changes which device-reload command is used.
            ForceReloadDevice = new CommandBase(p => ViewContentController.ForceReloadDevice.Execute(p), p => ViewContentController.ForceReloadDevice.CanExecute(p));
            CloseSettings = new CommandBase(p => Eventer.Raise(this, CloseRequested));
        }

        public event EventHandler CloseRequested;
        #endregion

        public DesktopSettingsViewModel(DeviceViewContentController viewContentController, ApplicationOptions applicationOptions) :
            base(0)
        {
            ApplicationOptions = applicationOptions;
            // Runs before InitializeCommands so the forwarding commands never wrap a null
            // controller; ApplicationOptions is stored before this check and is not validated.
            Validate.ParamNotNull(viewContentController, "viewContentController");
            ViewContentController = viewContentController;
            InitializeCommands();
        }
    }

    #endregion

    #region Desktop Exiting ViewModels

    class DesktopExitingViewModel : DesktopDialogViewModel
    {
        public DesktopExitingViewModel()
        {
            Title = Language.ProductName;
            MessageText = String.Format("{0}...", Language.ExitingDesktopSoftwareMessage);
            ShowWaitSpinner = true;
            IsBannerStyle = false;
        }

        public void CloseView()
        {
            // Marks the dialog invalid before asking for closure, and the null check means nothing
            // else happens when no CloseNow handler is attached.
            IsValid = false;

            if (CloseNow != null)
            {
                CloseNow(false);
            }
        }
    }

    #endregion

    #region Device Management ViewModels

    class DeviceCharacteristicsUpdateViewModel : MessageBoxViewModel
    {
        public DeviceCharacteristicsUpdateViewModel(OnCompleteDelegate onComplete)
            : base(MessageBoxType.Busy, MessageBoxButton.OK, onComplete, "DeviceCharUpdate")
        {
            DeviceManager deviceManager = App.Resolver.Resolve<IDeviceManager>() as DeviceManager;
            // Disabling the button keeps the user from dismissing the box while the update is
            // still running.
            Buttons[0].IsEnabled = false;
            HeaderText = Language.DeviceCharacteristicUpdateHeader;
            MessageText = Language.DeviceCharacteristicUpdateMessage;

            TaskDeprecated task = new TaskDeprecated("Update Device Characteristics", LogService.Logger);
            task.AddOperation((() =>
            {
                // Blocks a pool thread for ten seconds before the update, so the box stays open
                // for at least that long.
                Thread.Sleep(10000);
                deviceManager.UpdateDeviceCharacteristics();
            }));
            // The completion callback runs off the UI thread, so Abort is queued onto the
            // dispatcher.
            task.WhenComplete((() => Dispatcher.BeginInvoke(new Action(() => Abort()))));

            task.RunOnThreadPool();
        }
    }

    #endregion
}
