// Stand-in for a phone: a simulated device whose data lives in a folder of its own
// (application data\SimulatedDevices\<PIN>\Data); it connects (or fails with the error it is set to), saves
// its name, writes its logs, reports its status, and backs its data up to a file and restores it from one.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Xml.Linq;
using CalneVio.Common;
using CalneVio.Common.Constants;
using CalneVio.Services.Common;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Device;
using CalneVio.Services.Device.HandheldAgent;
using log4net;

namespace CalneVio.Services.DeviceManager
{
    public class Device : IDevice, IDeviceCapabilities, IHandheldAgentService, IDeviceStatus, IDeviceHardware
    {
        private string _friendlyName;
        private bool _attached;
        private bool _online;
        private DeviceState _state = DeviceState.Disconnected;
        private bool _knownDevice = true;
        private string _enteredPassword;
        private readonly object _nameLock = new object();

        public Device(uint pin, string friendlyName, DeviceOsType osType, DeviceFormFactor formFactor)
        {
            PIN = pin;
            _friendlyName = friendlyName;
            OsType = osType;
            FormFactor = formFactor;
            ModelName = "Simulated";
            PlatformVersion = "10.0.0.1";
            BundleVersion = "10.0.0.1";
            DefaultTransport = TransportType.USB;
            HardwareID = "0x" + (pin ^ 0x8D000000).ToString("X8", CultureInfo.InvariantCulture);
            BatteryLevel = 80;
            PasswordAttemptsLeft = 10;
            WorkScheduler = new DesktopWorkScheduler(LogManager.GetLogger(typeof(Device)));
            WorkFactory = new WorkFactory(this);
            FriendlyNameChangedCommand = new CommandBase(p => UpdateNameToDevice());
            Directory.CreateDirectory(DataFolder);
            if (File.Exists(NameFile))
            {
                _friendlyName = File.ReadAllText(NameFile);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler FriendlyNameUpdateToDevice;

        public uint PIN { get; private set; }

        public string sPIN
        {
            get { return PIN.ToString("X8", CultureInfo.InvariantCulture); }
        }

        public string FriendlyName
        {
            get { return _friendlyName; }
            set
            {
                if (_friendlyName == value)
                {
                    return;
                }
                _friendlyName = value;
                Raise("FriendlyName");
            }
        }

        public string ModelName { get; set; }
        public string HardwareID { get; set; }
        public string PlatformVersion { get; set; }
        public string BundleVersion { get; set; }
        public string GallaViaAppsVersion { get; set; }
        public string PersonalPerimeterBbid { get; set; }
        public DeviceOsType OsType { get; private set; }
        public DeviceFormFactor FormFactor { get; private set; }
        public TransportType DefaultTransport { get; set; }
        public bool IsBricked { get; set; }
        public bool IsCorpLiableDevice { get; set; }
        public bool IsComputerAccessDisallowed { get; set; }
        public bool IsBackupRestoreDisallowed { get; set; }
        public bool Inoperative { get; set; }

        /// <summary>The error the next connections fail with, or null to connect.</summary>
        public DeviceConnectionErrorCode? ConnectError { get; set; }

        public int BatteryLevel { get; set; }
        public bool MutualAuthenticationEnabled { get; private set; }

        public DeviceState State
        {
            get { return _state; }
            private set { _state = value; Raise("State"); }
        }

        public bool IsAttached
        {
            get { return _attached; }
        }

        public bool IsConnected
        {
            get { return _attached && _online; }
        }

        public bool IsOnline
        {
            get { return _online; }
        }

        public IDeviceCapabilities Capabilities
        {
            get { return this; }
        }

        public IDeviceCharacteristics Characteristics
        {
            get { return new DeviceCharacteristics(this); }
        }

        public IWorkScheduler WorkScheduler { get; private set; }
        public WorkFactory WorkFactory { get; private set; }
        public ICommand FriendlyNameChangedCommand { get; private set; }

        public bool DeviceSwitchSupported
        {
            get { return OsType == DeviceOsType.Os10OrAbove || OsType == DeviceOsType.QNX; }
        }

        public bool DeviceDataMigrationSupported
        {
            get { return OsType == DeviceOsType.Os7_9 || OsType == DeviceOsType.Legacy || OsType == DeviceOsType.LegacyNormal; }
        }

        public bool IsKnownDevice
        {
            get { return _knownDevice; }
        }

        /// <summary>What the characteristics database knows of the device (apart, so that the device's type names no WPF type).</summary>
        private sealed class DeviceCharacteristics : IDeviceCharacteristics
        {
            private readonly Device _device;

            public DeviceCharacteristics(Device device)
            {
                _device = device;
            }

            public bool IsKnownDevice
            {
                get { return _device.IsKnownDevice; }
            }

            public System.Windows.Media.ImageSource DeviceImage
            {
                get { return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/CalneVio.Common;component/Resources/Home.png")); }
            }
        }

        /// <summary>The folder of the device's data (what a backup takes and a restore replaces).</summary>
        public string DataFolder
        {
            get { return Path.Combine(DeviceFolder, "Data"); }
        }

        private string DeviceFolder
        {
            get { return Path.Combine(ConstantFolders.ApplicationData.NativePath, "SimulatedDevices", sPIN); }
        }

        /// <summary>The name the phone keeps.</summary>
        private string NameFile
        {
            get { return Path.Combine(DeviceFolder, "Name.txt"); }
        }

        public bool TransportSupported(TransportType transport)
        {
            return transport == TransportType.Any || transport == TransportType.SCMANAGERMODE || transport == DefaultTransport;
        }

        public void RequestConnection(bool quiet, Action<IDevice, DeviceConnectionException> onComplete)
        {
            State = DeviceState.Connecting;
            ThreadPool.QueueUserWorkItem(s =>
            {
                DeviceConnectionException failure = null;
                if (!_attached)
                {
                    failure = new DeviceConnectionException(DeviceConnectionErrorCode.DeviceDisconnected, "The device is not attached");
                }
                else if (Password != null && _enteredPassword != Password)
                {
                    if (_enteredPassword != null && PasswordAttemptsLeft > 0)
                    {
                        PasswordAttemptsLeft--;
                    }
                    _enteredPassword = null;
                    failure = new DeviceConnectionException(DeviceConnectionErrorCode.PasswordRequired, "The device is locked");
                }
                else if (ConnectError.HasValue)
                {
                    failure = new DeviceConnectionException(ConnectError.Value, "The device refused the connection: " + ConnectError.Value);
                }
                if (failure == null)
                {
                    // Connected: the handshake is complete.
                    _online = true;
                    State = DeviceState.HandshakeComplete;
                    Raise("IsOnline");
                    Raise("IsConnected");
                }
                else
                {
                    State = failure.ErrorCode == DeviceConnectionErrorCode.PasswordRequired ? DeviceState.PasswordRequired : DeviceState.Disconnected;
                }
                onComplete(this, failure);
            });
        }

        /// <summary>The password the device is locked with, or null when it has none.</summary>
        public string Password { get; set; }

        public uint PasswordAttemptsLeft { get; private set; }

        public void SetPassword(System.Security.SecureString password)
        {
            _enteredPassword = password == null ? null : new System.Net.NetworkCredential(string.Empty, password).Password;
        }

        public bool GetLogs(string fileName, IDeviceDownloadLogsEventHandler handler)
        {
            string[] lines =
            {
                "PIN: " + sPIN, "Name: " + FriendlyName, "Model: " + ModelName, "OS: " + OsType,
                "Platform: " + PlatformVersion, "Bundle: " + BundleVersion, "Battery: " + BatteryLevel + "%", "Time: " + DateTime.Now.ToString("o")
            };
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    if (handler != null && handler.DeviceLogsProgress != null && !handler.DeviceLogsProgress(new Progress(i, lines.Length)))
                    {
                        writer.Close();
                        File.Delete(fileName);
                        return false;
                    }
                    writer.WriteLine(lines[i]);
                }
            }
            return true;
        }

        public IHandheldAgentService GetHandheldAgentService(CancellationToken token, HandheldAgentLoadType loadType)
        {
            if (!_online)
            {
                throw new DeviceConnectionException(DeviceConnectionErrorCode.DeviceDisconnected, "The device is not connected");
            }
            token.ThrowIfCancellationRequested();
            return this;
        }

        public IDeviceStatus GetDeviceStatus()
        {
            return this;
        }

        public IDeviceHardware GetDeviceHardware()
        {
            return this;
        }

        int IDeviceStatus.BatteryLevel
        {
            get { return BatteryLevel; }
        }

        /// <summary>Flash size less the data's size.</summary>
        public ulong FreeApplicationSpace
        {
            get { return FlashSize - (ulong)Directory.GetFiles(DataFolder, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length); }
        }

        public ulong FlashSize
        {
            get { return 8UL << 30; }
        }

        public void EnableMutualAuthentication(bool enable)
        {
            MutualAuthenticationEnabled = enable;
        }

        /// <summary>Writes the device's data into a backup file; false when cancelled through the progress.</summary>
        public bool Backup(string backupFile, Func<double, bool> progress)
        {
            string[] files = Directory.GetFiles(DataFolder, "*", SearchOption.AllDirectories);
            string partial = backupFile + ".part";
            using (ZipArchive archive = ZipFile.Open(partial, ZipArchiveMode.Create))
            {
                for (int i = 0; i < files.Length; i++)
                {
                    if (progress != null && !progress((double)i / files.Length))
                    {
                        archive.Dispose();
                        File.Delete(partial);
                        return false;
                    }
                    archive.CreateEntryFromFile(files[i], files[i].Substring(DataFolder.Length + 1));
                }
            }
            File.Delete(backupFile);
            File.Move(partial, backupFile);
            return true;
        }

        /// <summary>Replaces the device's data with a backup's; false when cancelled through the progress.</summary>
        public bool Restore(string backupFile, Func<double, bool> progress)
        {
            using (ZipArchive archive = ZipFile.OpenRead(backupFile))
            {
                Directory.Delete(DataFolder, true);
                Directory.CreateDirectory(DataFolder);
                for (int i = 0; i < archive.Entries.Count; i++)
                {
                    if (progress != null && !progress((double)i / archive.Entries.Count))
                    {
                        return false;
                    }
                    string target = Path.Combine(DataFolder, archive.Entries[i].FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    archive.Entries[i].ExtractToFile(target, true);
                }
            }
            return true;
        }

        internal void SetAttached(bool attached)
        {
            _attached = attached;
            if (!attached)
            {
                _online = false;
                State = DeviceState.Disconnected;
            }
            Raise("IsAttached");
            Raise("IsOnline");
            Raise("IsConnected");
        }

        internal void MarkCharacteristicsKnown()
        {
            _knownDevice = true;
        }

        internal static Device FromSettings(XElement element)
        {
            Device device = new Device(uint.Parse((string)element.Attribute("PIN"), NumberStyles.HexNumber),
                (string)element.Attribute("Name") ?? "Phone",
                (DeviceOsType)Enum.Parse(typeof(DeviceOsType), (string)element.Attribute("OsType") ?? "Os10OrAbove"),
                (DeviceFormFactor)Enum.Parse(typeof(DeviceFormFactor), (string)element.Attribute("FormFactor") ?? "Handheld"));
            device.ModelName = (string)element.Attribute("Model") ?? device.ModelName;
            device.PlatformVersion = (string)element.Attribute("Platform") ?? device.PlatformVersion;
            device.HardwareID = (string)element.Attribute("HardwareID") ?? device.HardwareID;
            device.GallaViaAppsVersion = (string)element.Attribute("AppsVersion");
            device.DefaultTransport = (TransportType)Enum.Parse(typeof(TransportType), (string)element.Attribute("Transport") ?? "USB");
            string error = (string)element.Attribute("ConnectError");
            device.ConnectError = error == null ? (DeviceConnectionErrorCode?)null : (DeviceConnectionErrorCode)Enum.Parse(typeof(DeviceConnectionErrorCode), error);
            device.Password = (string)element.Attribute("Password");
            device._knownDevice = !((bool?)element.Attribute("Unknown") ?? false);
            return device;
        }

        public override bool Equals(object obj)
        {
            IDevice other = obj as IDevice;
            return other != null && other.PIN == PIN;
        }

        public override int GetHashCode()
        {
            return (int)PIN;
        }

        public override string ToString()
        {
            return FriendlyName + " (" + sPIN + ")";
        }

        /// <summary>The device as the native layer knows it; here the simulated device itself.</summary>
        public Device InternalDevice
        {
            get { return this; }
        }

        /// <summary>The device's unique id in the native layer.</summary>
        public string Uid
        {
            get { return sPIN; }
        }

        public bool SaveDeviceName(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return false;
            }
            lock (_nameLock)
            {
                File.WriteAllText(NameFile, _friendlyName ?? "");
            }
            return true;
        }

        // A finished edit of the name: whoever writes to the phone (its settings) schedules the write.
        private void UpdateNameToDevice()
        {
            EventHandler handler = FriendlyNameUpdateToDevice;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void Raise(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private class Progress : IProgressInformation
        {
            public Progress(long done, long total)
            {
                BytesDone = done;
                BytesTotal = total;
            }

            public long BytesDone { get; private set; }
            public long BytesTotal { get; private set; }
        }
    }
}
