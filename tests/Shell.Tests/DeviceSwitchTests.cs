/*
 * Tests for moving data between phones through the device-switch wizard's backup-and-restore
 * member. Phones are attached to one shared device manager and connected before use. The member
 * backs up the source phone's data folder to a file, restores it onto the destination so that it
 * replaces the files already there, and stores the backup file path in the configuration under the
 * destination's PIN. Further tests cover retrying a failed backup, a cancelled backup, the option
 * page's wait for data and the wizard's rule for which pairs of phones it accepts.
 */
using System;
using System.IO;
using System.Threading;
using CalneVio.Common.Models;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Shell.ViewModel.DeviceSwitchWizard;
using Microsoft.Practices.Prism.Events;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Shell.Tests
{
    public class DeviceSwitchTests
    {
        /// <summary>
        /// Minimal coordinator: it passes the name string to the base and sets both devices at
        /// once, so the tests need no selection step.
        /// </summary>
        private class Switch : DeviceSwitchCoordinatorModel
        {
            public Switch(IDevice source, IDevice destination) : base("ManualDeviceSwitch")
            {
                SourceDevice = source;
                DestinationDevice = destination;
            }
        }

        /// <summary>
        /// Option whose readiness the test controls: Ready sets IsOptionContentReady, and the
        /// preflight check gives no warning.
        /// </summary>
        private class Option : DeviceSwitchOptionViewModel
        {
            public void Ready()
            {
                IsOptionContentReady = true;
            }

            public override DeviceSelectionWarning DoPreflightCheck(DeviceSwitchPreflightCheckStage stage, IDevice device)
            {
                return null;
            }
        }

        /// <summary>
        /// Static, so every test in the class shares one manager, and each device attached to it
        /// stays attached for the rest of the run.
        /// </summary>
        private static readonly DeviceManager Manager = new DeviceManager(new EventAggregator());

        /// <summary>
        /// Attaches the device and blocks until its connection callback fires, failing after five
        /// seconds; it returns the same device so it can wrap a constructor call.
        /// </summary>
        private static Device Connect(Device device)
        {
            Manager.Attach(device);
            var done = new ManualResetEvent(false);
            device.RequestConnection(true, (d, e) => done.Set());
            Assert.True(done.WaitOne(5000));
            return device;
        }

        /// <summary>
        /// Each configuration gets a folder under the temp path, and two services on the same
        /// folder name see the same saved settings, which the reload step in the first test depends
        /// on.
        /// </summary>
        private static ConfigurationService Configuration(ConfigurationManager manager, string folder)
        {
            return new ConfigurationService(manager, new FolderPath(Path.Combine(Path.GetTempPath(), "program-tests", folder)));
        }

        [Fact]
        public void TheOldPhonesDataIsBackedUpAndRestoredOntoTheNewPhone()
        {
            Device oldPhone = Connect(new Device(0x5100A1, "Old", DeviceOsType.Os10OrAbove, DeviceFormFactor.GallaViaHandheld));
            Device newPhone = Connect(new Device(0x5100B1, "New", DeviceOsType.Os10OrAbove, DeviceFormFactor.GallaViaHandheld));
            // The source gets a file to carry over; the destination gets a file that must be gone
            // after the restore, which shows the restore replaces the folder's contents instead of
            // merging.
            File.WriteAllText(Path.Combine(oldPhone.DataFolder, "contacts.vcf"), "BEGIN:VCARD");
            File.WriteAllText(Path.Combine(newPhone.DataFolder, "empty.txt"), "");
            string folder = "config-" + Guid.NewGuid().ToString("N");
            ConfigurationService configuration = Configuration(new ConfigurationManager(), folder);
            var coordinator = new Switch(oldPhone, newPhone);
            var member = new BackupRestoreSwitchMemberModel(coordinator, configuration);

            // Participation must be accepted before the operations run, and accepting it makes the
            // source options ready.
            Assert.True(coordinator.RequestParticipation(member));
            Assert.True(member.SourceDeviceOptions.IsOptionContentReady);
            // Backup has to run first: the restore then puts the backed-up contacts file onto the
            // new phone.
            DeviceSwitchOperationResult backup = member.SourceDeviceOperationModel.PerformOperation();
            DeviceSwitchOperationResult restore = member.DestinationDeviceOperationModel.PerformOperation();

            Assert.False(backup.HasErrors);
            Assert.False(restore.HasErrors);
            // Only the first item of the restore result is checked.
            Assert.Equal(DeviceSwitchOperationResult.ItemType.Successful, restore.Items[0].Type);
            Assert.Equal("BEGIN:VCARD", File.ReadAllText(Path.Combine(newPhone.DataFolder, "contacts.vcf")));
            Assert.False(File.Exists(Path.Combine(newPhone.DataFolder, "empty.txt")));

            // A fresh manager loads the folder again, proving the backup path was written to disk
            // and not just kept in memory.
            var loaded = new ConfigurationManager();
            Configuration(loaded, folder).LoadConfiguration();
            // The setting lives in a BackupRestore section nested inside a section named by the
            // new phone's PIN, under the device configuration.
            var section = loaded.LoadOrCreateConfigurationSection(loaded.LoadOrCreateConfigurationSection(loaded.DeviceConfiguration, newPhone.PIN.ToString()), "BackupRestore");
            Assert.Equal(member.BackupFile, loaded.LoadOrCreateConfigurationSetting<string>(section, "LastMigrationBackupFile", null).GetValue<string>(null));
        }

        [Fact]
        public void ABackupThatFailsCanBeRetriedAndACancelledOneStops()
        {
            var oldPhone = new Device(0x5100A2, "Old", DeviceOsType.Os10OrAbove, DeviceFormFactor.GallaViaHandheld);
            // Neither phone is connected and the new one disallows backup and restore, so both
            // operations fail at first.
            var newPhone = new Device(0x5100B2, "New", DeviceOsType.Os10OrAbove, DeviceFormFactor.GallaViaHandheld) { IsBackupRestoreDisallowed = true };
            File.WriteAllText(Path.Combine(oldPhone.DataFolder, "notes.txt"), "note");
            var member = new BackupRestoreSwitchMemberModel(new Switch(oldPhone, newPhone), Configuration(new ConfigurationManager(), "config-retry"));

            Assert.True(member.SourceDeviceOperationModel.PerformOperation().HasErrors);
            Assert.True(member.DestinationDeviceOperationModel.PerformOperation().HasErrors);
            // The source check gives no warning; the destination check returns a warning that does
            // not let the wizard go on.
            Assert.Null(member.SourceDeviceOptions.DoPreflightCheck(DeviceSwitchPreflightCheckStage.CONNECTED_SOURCE, oldPhone));
            Assert.False(member.DestinationDeviceOptions.DoPreflightCheck(DeviceSwitchPreflightCheckStage.CONNECTED_DESTINATION, newPhone).CanContinue);

            // Once the old phone is connected, the same member's backup succeeds, so a failed
            // backup can be run again without a new member.
            Connect(oldPhone);
            Assert.False(member.SourceDeviceOperationModel.PerformOperation().HasErrors);
            Assert.True(File.Exists(member.BackupFile));

            // A new member on the same configuration folder; cancelling its progress before the
            // run makes the backup fail and leaves BackupFile null.
            var cancelled = new BackupRestoreSwitchMemberModel(new Switch(oldPhone, newPhone), Configuration(new ConfigurationManager(), "config-retry"));
            cancelled.SourceDeviceOperationModel.OperationProgress.Cancel(this);
            Assert.True(cancelled.SourceDeviceOperationModel.PerformOperation().HasErrors);
            Assert.Null(cancelled.BackupFile);
        }

        [Fact]
        public void AnOptionPageWaitsOnlyForTheOptionsItShows()
        {
            // The wizard's source-device page, an internal class, made as the wizard makes it.
            Type type = typeof(LogFileSource).Assembly.GetType("CalneVio.Shell.ViewModel.DeviceSwitchWizard.SourceDeviceOptionViewModel", true);
            // The true argument lets the non-public constructor be used.
            object page = Activator.CreateInstance(type, true);
            var earlier = new Option();
            var shown = new Option();

            // Setting Options to an option that is not ready makes the page wait.
            type.GetProperty("Options").SetValue(page, earlier);
            Assert.True((bool)type.GetProperty("IsWaitingForOptionData").GetValue(page));
            // Making the earlier option ready after it was cleared, and again after it was
            // replaced, changes nothing: the page follows only the option it currently holds, and
            // stops waiting once that one is ready.
            type.GetProperty("Options").SetValue(page, null);
            earlier.Ready();
            type.GetProperty("Options").SetValue(page, shown);
            earlier.Ready();
            Assert.True((bool)type.GetProperty("IsWaitingForOptionData").GetValue(page));
            shown.Ready();
            Assert.False((bool)type.GetProperty("IsWaitingForOptionData").GetValue(page));
        }

        [Fact]
        public void TheWizardAcceptsOnlyAnotherPhoneOfTheSameKindThatIsNotAnOldOs()
        {
            // The rule is the wizard's own; the wizard is not constructed (its constructor reaches the WPF application).
            Type type = typeof(BackupRestoreSwitchMemberModel).Assembly.GetType("CalneVio.Shell.ViewModel.DeviceSwitchWizard.DeviceSwitchWizardViewModel", true);
            object wizard = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            // Accepted: a different phone of the same form factor and OS class, or a null first
            // argument. Rejected: the same device twice, a tablet paired with a phone, and an
            // old-OS phone on either side.
            Func<IDevice, IDevice, bool> validate = (n, s) => (bool)type.GetMethod("ValidateDeviceSelection").Invoke(wizard, new object[] { n, s });
            var phone = new Device(0x5100C1, "Phone", DeviceOsType.Os10OrAbove, DeviceFormFactor.GallaViaHandheld);
            var otherPhone = new Device(0x5100C2, "Phone 2", DeviceOsType.Os10OrAbove, DeviceFormFactor.GallaViaHandheld);
            var oldPhone = new Device(0x5100C3, "Old", DeviceOsType.Os7_9, DeviceFormFactor.GallaViaHandheld);
            var tablet = new Device(0x5100C4, "Tablet", DeviceOsType.Os10OrAbove, DeviceFormFactor.Tablet);

            Assert.True(validate(otherPhone, phone));
            Assert.True(validate(null, phone));
            Assert.False(validate(phone, phone));
            Assert.False(validate(tablet, phone));
            Assert.False(validate(phone, oldPhone));
            Assert.False(validate(oldPhone, phone));
        }
    }
}
