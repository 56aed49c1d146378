/*
 * Tests for device-level work in the shell: display-name validation and correction for devices and
 * desktops, repeated friendly-name saves running through the device's work scheduler without
 * raising notifications, and a log download stopped by cancelling its progress model. The
 * name-save test builds the container as the program does: it creates the internal bootstrapper
 * through reflection and puts its container into the application's static resolver before the
 * device manager and view model are made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Shell.Model;
using CalneVio.Shell.ViewModel;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.UnityExtensions;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Notification;
using Unity;
using Xunit;

namespace CalneVio.Shell.Tests
{
    public class DeviceJobTests
    {
        [Fact]
        public void DeviceAndDesktopNamesAreValidatedAndCorrected()
        {
            // Correction turns the space into a hyphen and drops the exclamation mark, so "My
            // Phone!" becomes "My-Phone", and that result validates, since null means no error.
            Assert.Equal("My-Phone", DisplayNameValidation.CorrectDisplayName(DisplayNameValidationType.Device, "My Phone!", "Phone"));
            Assert.Null(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, "My-Phone", false));
            // A leading hyphen is rejected unless the last argument is true, while the
            // 20-character name is rejected outright.
            Assert.NotNull(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, "-Phone", false));
            Assert.Null(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, "-Phone", true));
            Assert.NotNull(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, "Phone-number-sixteen", false));
            // When nothing usable is left of the input, the fallback given as the third argument
            // is returned.
            Assert.Equal("Phone", DisplayNameValidation.CorrectDisplayName(DisplayNameValidationType.Device, "%%%", "Phone"));

            // Desktop names reject a slash, and correction removes it: "Work/PC" becomes "WorkPC".
            // An empty desktop name is invalid.
            Assert.NotNull(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Desktop, "Work/PC", false));
            Assert.Equal("WorkPC", DisplayNameValidation.CorrectDisplayName(DisplayNameValidationType.Desktop, "Work/PC", "PC"));
            Assert.NotNull(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Desktop, "", false));
        }

        [Fact]
        public void ANameThatCorrectsToAReservedOneFallsBack()
        {
            // The result here is the fallback, not a trimmed form of the input, and the fallback
            // itself passes validation.
            string corrected = DisplayNameValidation.CorrectDisplayName(DisplayNameValidationType.Device, "con.", "Phone");

            Assert.Equal("Phone", corrected);
            Assert.Null(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, corrected, false));
        }

        [Fact]
        public void NameSavesFromTheNewDeviceCardAllReachThePhone()
        {
            // As the program joins them: the bootstrapper's container as the shell's resolver, the notifier (one that
            // keeps what it is told), a connected phone and its settings page.
            Type bootstrapperType = typeof(LogFileSource).Assembly.GetType("CalneVio.Shell.Bootstrapper");
            IUnityContainer resolver = ((UnityBootstrapper)Activator.CreateInstance(bootstrapperType, true)).Container;
            var notified = new List<INotificationMessage>();
            // This registration goes on the bootstrapper's container, so anything that resolves
            // INotifier from it later gets the list-keeping notifier.
            resolver.RegisterInstance<INotifier>(new KeptNotifications(notified));
            // Set through reflection on a static property, so the container stays in place for any
            // later test in the same process.
            typeof(LogFileSource).Assembly.GetType("CalneVio.Shell.DesktopApplication").GetProperty("Resolver").SetValue(null, resolver);
            var phone = new Device(0x5300D1, "Work phone", DeviceOsType.Os10OrAbove, DeviceFormFactor.Handheld);
            new DeviceManager(resolver.Resolve<IEventAggregator>()).Attach(phone);
            // Kept alive to the end by GC.KeepAlive so it cannot be collected while the saves run.
            var settings = new DeviceSettingsViewModel(phone, 1);
            var connected = new ManualResetEvent(false);
            // The callback sets the event once the connection is reported; the test fails if that
            // takes over five seconds.
            phone.RequestConnection(true, (d, e) => connected.Set());
            Assert.True(connected.WaitOne(5000));

            // As DeviceInitialSettingViewModel.SaveSettings, again and again.
            for (int i = 0; i < 20; i++)
            {
                // Twenty saves in a row queue work on the phone; the last value, Phone-19, is the
                // one expected to stick.
                phone.FriendlyName = "Phone-" + i;
                phone.FriendlyNameChangedCommand.Execute(null);
            }

            // Waits up to five seconds for the scheduler's queue to drain before checking that no
            // notification was raised.
            Assert.True(SpinWait.SpinUntil(() => !phone.WorkScheduler.IsWorkQueueBusy, 5000));
            Assert.Empty(notified);
            // A new Device made with the same constructor arguments reads back the saved name, so
            // the save outlives the instance that made it.
            Assert.Equal("Phone-19", new Device(0x5300D1, "Work phone", DeviceOsType.Os10OrAbove, DeviceFormFactor.Handheld).FriendlyName);
            GC.KeepAlive(settings);
        }

        [Fact]
        public void CancellingTheLogProgressFromTheStatusBarStopsTheDownload()
        {
            var progress = new ProgressViewModel { CancelEnabled = true };
            var handler = new DeviceDownloadLogsEventHandler(progress, CancellationToken.None);
            // Before cancelling, DeviceLogsProgress returns true, which lets the download go on.
            Assert.True(handler.DeviceLogsProgress(null));

            // The status bar's cancel button cancels the work item's progress.
            ((INotifyProgress)progress).Cancel(null);

            // The handler reports the cancellation made on the progress model, so it follows that
            // model's state.
            Assert.True(handler.IsCancelled);
            string logFile = Path.Combine(Path.GetTempPath(), "program-tests", "log-" + Guid.NewGuid().ToString("N") + ".pb");
            Directory.CreateDirectory(Path.GetDirectoryName(logFile));
            // With the handler cancelled, GetLogs returns false and leaves no file at the path.
            Assert.False(new Device(0x5300A1, "Logs", DeviceOsType.Os10OrAbove, DeviceFormFactor.Handheld).GetLogs(logFile, handler));
            Assert.False(File.Exists(logFile));
        }

        /// <summary>
        /// Notifier that adds every message to the caller's list; each handle it returns is given
        /// an action that removes that same message from the list.
        /// </summary>
        private class KeptNotifications : INotifier
        {
            private readonly List<INotificationMessage> _kept;

            public KeptNotifications(List<INotificationMessage> kept)
            {
                _kept = kept;
            }

            public NotificationHandle Notify(INotificationMessage message)
            {
                _kept.Add(message);
                return new NotificationHandle(() => _kept.Remove(message));
            }
        }
    }
}
