/*
 * Presents a device's name and picture for binding. It listens to the device from construction
 * until Dispose, and forwards only FriendlyName changes, as DeviceName changes.
 */
using System.ComponentModel;
using CalneVio.Services.Device;

namespace CalneVio.Common.ViewModel
{
    /// <summary>A device's picture and name, kept up to date with the device.</summary>
    public class DeviceImageViewModel : ViewModelBase
    {
        public DeviceImageViewModel(IDevice device)
        {
            Device = device;
            UseAsLeftHandContent = true;
            // The device holds a reference to this model until Dispose removes the handler.
            device.PropertyChanged += OnDevicePropertyChanged;
        }

        public IDevice Device { get; private set; }

        /// <summary>Shown at the left of its page (true), or within it.</summary>
        public bool UseAsLeftHandContent { get; set; }

        public string DeviceName
        {
            get { return Device.FriendlyName; }
        }

        public System.Windows.Media.ImageSource DeviceImage
        {
            // Null while the device has no characteristics.
            get { return Device.Characteristics == null ? null : Device.Characteristics.DeviceImage; }
        }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other device properties raise nothing here, so no change is raised for DeviceImage.
            if (e.PropertyName == "FriendlyName")
            {
                OnPropertyChanged("DeviceName");
            }
        }

        protected override void Dispose(bool disposing)
        {
            Device.PropertyChanged -= OnDevicePropertyChanged;
            base.Dispose(disposing);
        }
    }
}
