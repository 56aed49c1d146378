namespace CalneVio.Shell.ViewModel
{
    using System.Windows.Input;
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.Device;

    /// <summary>
    /// Shown over a device's view while the device is disconnected; offers to reload it.
    /// </summary>
    public class DisconnectedDeviceViewModel : ApplicationContentViewModel
    {
        /// <summary>
        /// The reload command comes from the caller; this card only holds it for binding.
        /// </summary>
        public DisconnectedDeviceViewModel(IDevice device, ICommand reloadDeviceCommand)
        {
            Device = device;
            ReloadDeviceCommand = reloadDeviceCommand;
        }

        public IDevice Device { get; private set; }

        public ICommand ReloadDeviceCommand { get; private set; }
    }
}
