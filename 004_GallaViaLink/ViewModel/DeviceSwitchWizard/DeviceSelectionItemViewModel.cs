/*
 * Wraps one device for a selection list, exposing it read-only with a CanSelect flag that raises
 * change notification and can be set only inside this assembly, presumably to enable or disable
 * that device's entry.
 */
using CalneVio.Common.Models;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    internal sealed class DeviceSelectionItemViewModel : ViewModelBase
    {
        public IDevice Device { get; private set; }

        public DeviceSelectionItemViewModel(IDevice device)
        {
            Device = device;
        }

        private bool _canSelect;

        // Internal so it can only be changed within this assembly
        public bool CanSelect
        {
            get { return _canSelect; }
            internal set
            {
                _canSelect = value;
                OnPropertyChanged("CanSelect");
            }
        }
    }
}
