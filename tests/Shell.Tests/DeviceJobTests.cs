using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Events;
using CalneVio.Services.DeviceManager;
using CalneVio.Shell.Model;
using CalneVio.Shell.ViewModel;
using Microsoft.Practices.Prism.Events;
using Torrora.Common.Utilities;
using Xunit;

namespace CalneVio.Shell.Tests
{
    public class DeviceJobTests
    {
        [Fact]
        public void DeviceAndDesktopNamesAreValidatedAndCorrected()
        {
            Assert.Equal("My-Phone", DisplayNameValidation.CorrectDisplayName(DisplayNameValidationType.Device, "My Phone!", "Phone"));
            Assert.Null(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, "My-Phone", false));
            Assert.NotNull(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, "-Phone", false));
            Assert.Null(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, "-Phone", true));
            Assert.NotNull(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, "Phone-number-sixteen", false));
            Assert.Equal("Phone", DisplayNameValidation.CorrectDisplayName(DisplayNameValidationType.Device, "%%%", "Phone"));

            Assert.NotNull(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Desktop, "Work/PC", false));
            Assert.Equal("WorkPC", DisplayNameValidation.CorrectDisplayName(DisplayNameValidationType.Desktop, "Work/PC", "PC"));
            Assert.NotNull(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Desktop, "", false));
        }

        [Fact]
        public void ANameThatCorrectsToAReservedOneFallsBack()
        {
            string corrected = DisplayNameValidation.CorrectDisplayName(DisplayNameValidationType.Device, "con.", "Phone");

            Assert.Equal("Phone", corrected);
            Assert.Null(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, corrected, false));
        }

        [Fact]
        public void AConnectingPhoneIsAnnouncedOnlineAndHasAHardwareId()
        {
            var events = new EventAggregator();
            var changes = new List<IDeviceAttributeChangedEventData>();
            events.GetEvent<DeviceAttributesChangedEvent>().Subscribe(change => changes.Add(change));
            var manager = new DeviceManager(events);
            manager.Start(IntPtr.Zero);
            var phone = new Device(0x5300B1, "Online", DeviceOsType.Os10OrAbove, DeviceFormFactor.Handheld);
            manager.Attach(phone);
            changes.Clear();

            var connected = new ManualResetEvent(false);
            phone.RequestConnection(true, (d, e) => connected.Set());

            Assert.True(connected.WaitOne(5000));
            Assert.Contains(changes, c => c.Device == phone && c.ChangedAttribute == DeviceAttributeChangeItem.ConnectionInfoAvailable && c.Device.IsOnline);
            Assert.Equal(CalneVio.Services.Device.DeviceState.HandshakeComplete, phone.State);
            Assert.False(string.IsNullOrEmpty(phone.HardwareID));
        }

        [Fact]
        public void CancellingTheLogProgressFromTheStatusBarStopsTheDownload()
        {
            var progress = new ProgressViewModel { CancelEnabled = true };
            var handler = new DeviceDownloadLogsEventHandler(progress, CancellationToken.None);
            Assert.True(handler.DeviceLogsProgress(null));

            // The status bar's cancel button cancels the work item's progress.
            ((INotifyProgress)progress).Cancel(null);

            Assert.True(handler.IsCancelled);
            string logFile = Path.Combine(Path.GetTempPath(), "program-tests", "log-" + Guid.NewGuid().ToString("N") + ".pb");
            Directory.CreateDirectory(Path.GetDirectoryName(logFile));
            Assert.False(new Device(0x5300A1, "Logs", DeviceOsType.Os10OrAbove, DeviceFormFactor.Handheld).GetLogs(logFile, handler));
            Assert.False(File.Exists(logFile));
        }
    }
}
