using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;
using CalneVio.Services.Common;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Device.HandheldAgent;

namespace CalneVio.Services.Device
{
    /// <summary>
    /// A device the computer knows: its identity, state, connection, work queue and services.
    /// </summary>
    public interface IDevice : INotifyPropertyChanged
    {
        uint PIN { get; }

        /// <summary>The PIN as the account service writes it (hexadecimal).</summary>
        string sPIN { get; }

        string FriendlyName { get; set; }
        string ModelName { get; }
        string HardwareID { get; }
        string PlatformVersion { get; }
        string BundleVersion { get; }
        string GallaViaAppsVersion { get; }
        string PersonalPerimeterBbid { get; }
        DeviceOsType OsType { get; }
        DeviceFormFactor FormFactor { get; }
        DeviceState State { get; }
        TransportType DefaultTransport { get; }
        IDeviceCapabilities Capabilities { get; }
        IDeviceCharacteristics Characteristics { get; }

        bool IsAttached { get; }
        bool IsConnected { get; }
        bool IsOnline { get; }
        bool Inoperative { get; }
        bool IsBricked { get; }
        bool IsCorpLiableDevice { get; }
        bool IsComputerAccessDisallowed { get; }
        bool IsBackupRestoreDisallowed { get; }

        IWorkScheduler WorkScheduler { get; }
        WorkFactory WorkFactory { get; }

        /// <summary>A finished edit of the friendly name: hands it on to the device (FriendlyNameUpdateToDevice).</summary>
        ICommand FriendlyNameChangedCommand { get; }

        /// <summary>Raised when the friendly name should be written to the device.</summary>
        event EventHandler FriendlyNameUpdateToDevice;

        bool TransportSupported(TransportType transport);

        /// <summary>How many tries at the device password are left before the device wipes itself.</summary>
        uint PasswordAttemptsLeft { get; }

        /// <summary>The device password that the next connection unlocks the device with.</summary>
        void SetPassword(System.Security.SecureString password);

        /// <summary>Connects; the callback gets the device and null, or the reason it failed.</summary>
        void RequestConnection(bool quiet, Action<IDevice, DeviceConnectionException> onComplete);

        /// <summary>Writes the device's logs to the file; false when it failed or was cancelled.</summary>
        bool GetLogs(string fileName, IDeviceDownloadLogsEventHandler handler);

        /// <summary>Writes the friendly name to the device.</summary>
        bool SaveDeviceName(System.Threading.CancellationToken token);

        /// <summary>Writes the device's data into the backup file; false when the progress callback cancels it.</summary>
        bool Backup(string backupFile, Func<double, bool> progress);

        /// <summary>Replaces the device's data with the backup file's; false when the progress callback cancels it.</summary>
        bool Restore(string backupFile, Func<double, bool> progress);

        IHandheldAgentService GetHandheldAgentService(CancellationToken token, HandheldAgentLoadType loadType);

        void EnableMutualAuthentication(bool enable);
    }
}
