// Stand-in for the device manager service: the phones are simulated (Device). The phones of SimulatedDevices.xml
// in the application data folder (none when there is none) are the known ones; those plugged in (Attached) are
// attached and announced at Start. A Legacy phone, which the previous desktop software manages, is announced through
// the inoperative update (the program adds it from there and shows its lander); the others as connected. A phone
// that goes on or off line is announced as an attribute change (ConnectionInfoAvailable).
// <Devices><Device PIN="2A3B4C5D" Name="Phone" Model="9900" OsType="Os7_9" FormFactor="Handheld" Platform="7.1.0.100"
//   AppsVersion="1.0.0.10" Transport="USB" Attached="true" Password="secret" ConnectError="DeviceNotConfigured"
//   HardwareID="0x8D000F03" /></Devices>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CalneVio.Common.Constants;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Events;
using Microsoft.Practices.Prism.Events;

namespace CalneVio.Services.DeviceManager
{
    public class DeviceManager : IDeviceManager, IDisposable
    {
        public const string SettingsFileName = "SimulatedDevices.xml";
        private readonly IEventAggregator _eventAggregator;
        private readonly List<Device> _devices = new List<Device>();
        private readonly List<Device> _pluggedIn = new List<Device>();
        private bool _started;

        public DeviceManager(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            Load(Path.Combine(ConstantFolders.ApplicationData.NativePath, SettingsFileName));
        }

        public IEnumerable<IDevice> KnownDevices
        {
            get { lock (_devices) { return _devices.Cast<IDevice>().ToList(); } }
        }

        public IEnumerable<IDevice> GetDevices(Func<IDevice, bool> filter)
        {
            return KnownDevices.Where(filter).ToList();
        }

        /// <summary>Starts watching for devices: the plugged-in ones are attached and announced.</summary>
        public void Start(IntPtr windowHandle)
        {
            _started = true;
            foreach (Device device in _pluggedIn)
            {
                Attach(device);
            }
        }

        public void Stop()
        {
            _started = false;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>A phone is plugged in: it becomes known and, once started, is announced.</summary>
        public void Attach(Device device)
        {
            lock (_devices)
            {
                if (!_devices.Contains(device))
                {
                    Add(device);
                }
            }
            device.SetAttached(true);
            if (_started && device.OsType == DeviceOsType.Legacy)
            {
                _eventAggregator.GetEvent<DeviceInoperativeUpdateEvent>().Publish(device);
            }
            else if (_started)
            {
                _eventAggregator.GetEvent<DeviceConnectedEvent>().Publish(device);
            }
        }

        /// <summary>A phone is unplugged.</summary>
        public void Detach(Device device)
        {
            device.SetAttached(false);
            if (_started)
            {
                _eventAggregator.GetEvent<DeviceDisconnectedEvent>().Publish(device);
            }
        }

        public void ForgetDevice(IDevice device)
        {
            lock (_devices)
            {
                _devices.RemoveAll(d => d.Equals(device));
            }
        }

        /// <summary>Fetches the characteristics of the devices the database did not know; they become known.</summary>
        public void UpdateDeviceCharacteristics()
        {
            foreach (Device device in KnownDevices.Cast<Device>())
            {
                device.MarkCharacteristicsKnown();
                _eventAggregator.GetEvent<DeviceInoperativeUpdateEvent>().Publish(device);
            }
        }

        private void Add(Device device)
        {
            _devices.Add(device);
            device.PropertyChanged -= OnDevicePropertyChanged;
            device.PropertyChanged += OnDevicePropertyChanged;
        }

        private void OnDevicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsOnline" && _started)
            {
                _eventAggregator.GetEvent<DeviceAttributesChangedEvent>().Publish(new AttributeChange((IDevice)sender, DeviceAttributeChangeItem.ConnectionInfoAvailable));
            }
        }

        private class AttributeChange : IDeviceAttributeChangedEventData
        {
            public AttributeChange(IDevice device, DeviceAttributeChangeItem changedAttribute)
            {
                Device = device;
                ChangedAttribute = changedAttribute;
            }

            public IDevice Device { get; private set; }
            public DeviceAttributeChangeItem ChangedAttribute { get; private set; }
        }

        private void Load(string settingsFile)
        {
            if (!File.Exists(settingsFile))
            {
                return;
            }
            foreach (XElement element in XDocument.Load(settingsFile).Root.Elements("Device"))
            {
                Device device = Device.FromSettings(element);
                Add(device);
                if ((bool?)element.Attribute("Attached") ?? true)
                {
                    _pluggedIn.Add(device);
                }
            }
        }
    }
}
