/*
 * Gives each side of the switch an option and an operation, and both operations call back into
 * this member, which holds the shared BackupFile. The source operation must succeed first: Restore
 * refuses to start while BackupFile is null, and only a successful Backup sets it. Each step
 * reports through a result with one error or success entry rather than by throwing.
 */
namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    using System;
    using System.Globalization;
    using System.IO;
    using CalneVio.Common.Constants;
    using CalneVio.Common.Extensions;
    using CalneVio.Common.Models;
    using CalneVio.Services.Configuration;
    using CalneVio.Services.Device;
    using CalneVio.Shell.Resources;
    using Torrora.Common.Filesystem;

    /// <summary>
    /// The device switch participant that moves the phone's data: the old phone is backed up into a file of the
    /// backup folder, and the file is restored onto the new phone, where it is recorded as BackupRestore/LastMigrationBackupFile.
    /// </summary>
    public class BackupRestoreSwitchMemberModel : DeviceSwitchMemberModel
    {
        /// <summary>
        /// Backups go into a Backups folder under the application data folder, which is created on
        /// demand before each backup.
        /// </summary>
        public static readonly IFolderPath BackupFolder = ConstantFolders.ApplicationData.Combine<IFolderPath>("Backups");

        private readonly DeviceSwitchCoordinatorModel _coordinator;
        private readonly ConfigurationService _configurationService;

        public BackupRestoreSwitchMemberModel(DeviceSwitchCoordinatorModel coordinator, ConfigurationService configurationService)
        {
            _coordinator = coordinator;
            _configurationService = configurationService;
            SourceDeviceOptions = new BackupRestoreOption(Language.DeviceSwitchTransferDataCheckBox, Language.TransferDataActionDescription);
            DestinationDeviceOptions = new BackupRestoreOption(Language.NewDeviceStartTransfer, Language.RestoreDescription);
            SourceDeviceOperationModel = new BackupRestoreOperation(this, true);
            DestinationDeviceOperationModel = new BackupRestoreOperation(this, false);
        }

        /// <summary>The file of the last backup of the old phone.</summary>
        public string BackupFile { get; private set; }

        private DeviceSwitchOperationResult Backup(BackupRestoreOperation operation)
        {
            var result = new DeviceSwitchOperationResult();
            IDevice device = _coordinator.SourceDevice;
            if (device == null || !device.IsConnected)
            {
                // A missing or disconnected source device ends the step with an error entry before
                // any folder or file is touched.
                return result.Add(DeviceSwitchOperationResult.ItemType.Error, Language.DeviceSwitchPrepRequiresConnection);
            }

            BackupFolder.EnsureExists();
            // The name is the device's sPIN, a dash and the local time as yyyyMMdd-HHmmss in the
            // invariant culture, so backups of one device started at least a second apart get
            // different names.
            string file = Path.Combine(BackupFolder.NativePath,
                string.Format(CultureInfo.InvariantCulture, "{0}-{1:yyyyMMdd-HHmmss}.bbb", device.sPIN, DateTime.Now));
            if (!operation.Run(p => device.Backup(file, p)))
            {
                return result.Add(DeviceSwitchOperationResult.ItemType.Error, Language.DeviceSwitchErrorCaptionText);
            }

            // Set only after a successful run, so a failed or cancelled backup leaves any earlier
            // file in place for Restore.
            BackupFile = file;
            return result.Add(DeviceSwitchOperationResult.ItemType.Successful, Language.SettingsBackup);
        }

        private DeviceSwitchOperationResult Restore(BackupRestoreOperation operation)
        {
            var result = new DeviceSwitchOperationResult();
            IDevice device = _coordinator.DestinationDevice;
            // Restore needs both a connected destination and a file from an earlier successful
            // Backup.
            if (device == null || !device.IsConnected || BackupFile == null)
            {
                return result.Add(DeviceSwitchOperationResult.ItemType.Error, Language.DestinationDeviceConnectionRequired);
            }

            ConfigurationManager configMgr = _configurationService.ConfigurationManager;
            // The file is recorded under the destination's PIN section and saved before the
            // restore runs, so the setting keeps the path even when the restore then fails or is
            // cancelled.
            var deviceConfig = configMgr.LoadOrCreateConfigurationSection(configMgr.DeviceConfiguration, device.PIN.ToString());
            var brGroup = configMgr.LoadOrCreateConfigurationSection(deviceConfig, "BackupRestore");
            var lastMigrationBackupFile = configMgr.LoadOrCreateConfigurationSetting<string>(brGroup, "LastMigrationBackupFile", null);
            lastMigrationBackupFile.SetValue(BackupFile);
            lastMigrationBackupFile.Commit();
            _configurationService.SaveConfiguration();

            if (!operation.Run(p => device.Restore(BackupFile, p)))
            {
                return result.Add(DeviceSwitchOperationResult.ItemType.Error, Language.DeviceSwitchRestoreErrorCaptionText);
            }
            return result.Add(DeviceSwitchOperationResult.ItemType.Successful, Language.SuccessfulDataMigration);
        }

        private sealed class BackupRestoreOption : DeviceSwitchOptionViewModel
        {
            public BackupRestoreOption(string caption, string explanation)
            {
                OptionCaptionText = caption;
                OptionExplainText = explanation;
                IsOptionContentReady = true;
            }

            /// <summary>
            /// A device that disallows backup and restore gets a warning that cannot be continued
            /// past; a null device or one that allows it gets no warning.
            /// </summary>
            public override DeviceSelectionWarning DoPreflightCheck(DeviceSwitchPreflightCheckStage stage, IDevice device)
            {
                if (device == null || !device.IsBackupRestoreDisallowed)
                {
                    return null;
                }
                return new DeviceSelectionWarning { CanContinue = false, Title = Language.SwitchConnectErrorTitle, Message = Language.SelectedDeviceBackupRestoreBlocked };
            }
        }

        private sealed class BackupRestoreOperation : DeviceSwitchOperationModel
        {
            private readonly BackupRestoreSwitchMemberModel _member;
            private readonly bool _isBackup;

            public BackupRestoreOperation(BackupRestoreSwitchMemberModel member, bool isBackup)
            {
                _member = member;
                _isBackup = isBackup;
                // One type serves both sides; the flag picks this progress text and the step that
                // PerformOperation runs.
                OperationProgress.Description = isBackup ? Language.SettingsBackup : Language.RestoreDescription;
                OperationProgress.CancelEnabled = true;
            }

            public override DeviceSwitchOperationResult PerformOperation()
            {
                return _isBackup ? _member.Backup(this) : _member.Restore(this);
            }

            /// <summary>Runs the device's work with the progress shown; false when it failed or was cancelled.</summary>
            public bool Run(Func<Func<double, bool>, bool> work)
            {
                try
                {
                    return work(p =>
                    {
                        // The device reports progress as a fraction, e.g. 0.42 shows as 42
                        // percent; the callback answers false once the user has cancelled.
                        OperationProgress.ProgressPercentage = p * 100;
                        return !OperationProgress.IsCancelled;
                    });
                }
                catch (Exception e)
                {
                    // Any exception from the device work is logged and becomes false, so the
                    // caller adds the step's error entry instead of the exception propagating.
                    LogService.Logger.Error("Device switch backup or restore failed.", e);
                    return false;
                }
            }
        }
    }
}
