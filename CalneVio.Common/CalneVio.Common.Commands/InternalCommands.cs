/*
 * Holds static Prism CompositeCommands that separate parts of the desktop program use to signal
 * one another, plus data classes that carry values between senders and handlers. A receiver
 * registers its command on a shared field, and a sender executes that field with a data object.
 * Every registered handler of one execution therefore sees the same instance. Mutable data, such
 * as QueryApplicationExitData, can collect answers from the handlers.
 */
using CalneVio.Services.Device;
using CalneVio.Common.ViewModel;
using Microsoft.Practices.Prism.Commands;

namespace CalneVio.Common.Commands
{
    /// <summary>
    /// The desktop program's own commands between its parts, and their data.
    /// </summary>
    public static class InternalCommands
    {
        /// <summary>
        /// Each field is created once when the class is first touched and lives for the process.
        /// Handlers registered on it stay registered until they are unregistered.
        /// </summary>
        public static readonly CompositeCommand AutoDownloadSoftwareUpdatesValueChanged = new CompositeCommand();
        public static readonly CompositeCommand SetAutoDownloadSoftwareUpdates = new CompositeCommand();
        public static readonly CompositeCommand GetAutoDownloadSoftwareUpdates = new CompositeCommand();
        public static readonly CompositeCommand DeviceFriendlyNameUpdated = new CompositeCommand();
        public static readonly CompositeCommand DeviceListUpdatedCommand = new CompositeCommand();
        public static readonly CompositeCommand DeviceMemoryInformationUpdated = new CompositeCommand();
        public static readonly CompositeCommand ForgetDeviceCommand = new CompositeCommand();
        public static readonly CompositeCommand HasDeviceExecutedOneWayPimSyncCommand = new CompositeCommand();
        public static readonly CompositeCommand LaunchRestoreDialog = new CompositeCommand();
        public static readonly CompositeCommand MinimizeToTrayCommand = new CompositeCommand();
        public static readonly CompositeCommand QueryApplicationExit = new CompositeCommand();
        public static readonly CompositeCommand RefreshAtMidnight = new CompositeCommand();
        public static readonly CompositeCommand SelectedDeviceChangedCommand = new CompositeCommand();
        public static readonly CompositeCommand WizardSetSyncStatusCommand = new CompositeCommand();

        public class AutoDownloadSoftwareUpdatesParam
        {
            public bool Enabled { get; set; }
        }

        /// <summary>
        /// Immutable after construction, so every handler of one execution reads the same PIN and
        /// name.
        /// </summary>
        public class DeviceFriendlyNameData
        {
            /// <param name="pin">the device, or 0 for the computer</param>
            public DeviceFriendlyNameData(uint pin, string friendlyName)
            {
                PIN = pin;
                FriendlyName = friendlyName;
            }

            public uint PIN { get; private set; }
            public string FriendlyName { get; private set; }
        }

        /// <summary>
        /// Has settable properties, so a handler can fill in HasDeviceExecutedOneWayPimSync on the
        /// instance the sender passed.
        /// </summary>
        public class HasDeviceExecutedOneWayPimSyncCommandData
        {
            public IDevice Device { get; set; }
            public bool HasDeviceExecutedOneWayPimSync { get; set; }
        }

        /// <summary>Asks whether the application may exit; a handler that can't let it sets a reason.</summary>
        public class QueryApplicationExitData
        {
            /// <summary>
            /// Derived from Reason, so there is no separate flag to keep in step. A null or empty
            /// Reason means the exit may go ahead. Any handler that sets a Reason blocks the exit,
            /// and a later handler can overwrite or clear it.
            /// </summary>
            public bool CanExit
            {
                get { return string.IsNullOrEmpty(Reason); }
            }

            public string Reason { get; set; }
        }

        /// <summary>
        /// Immutable and carries the two wizard choices for one device.
        /// </summary>
        public class WizardSetSyncStatusData
        {
            public WizardSetSyncStatusData(IDevice device, bool syncEnabled, bool autoImportCameraEnabled)
            {
                Device = device;
                SyncEnabled = syncEnabled;
                AutoImportCameraEnabled = autoImportCameraEnabled;
            }

            public IDevice Device { get; private set; }
            public bool SyncEnabled { get; private set; }
            public bool AutoImportCameraEnabled { get; private set; }
        }
    }
}
