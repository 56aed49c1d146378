/*
 * Pairs a display name and command with the device that the command acts on.
 */
namespace CalneVio.Shell.ViewModel
{
    using System.Windows.Input;

    using CalneVio.Common;
    using CalneVio.Services.Device;
    using CalneVio.Common.ViewModel;

    public class DeviceCommandViewModel : CommandViewModel
    {
        public DeviceCommandViewModel(string displayName, IDevice device, ICommand command)
            : base(displayName, command)
        {
            this.Device = device;
        }

        /// <summary>
        /// Set only by the constructor and never checked for null.
        /// </summary>
        public IDevice Device { get; private set; }
    }
}
