/*
 * Backs the wizard's selected-device status area with two bindable properties: an image view model
 * for the chosen device and a transition status text. Each setter raises a change notification
 * under its property's name, so bound views refresh. Outside this assembly they change only
 * through SetSelectedDevice and ResetDeviceTransitionStatus.
 */
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.Native;
using Unity;
using System.Windows.Controls;
using CalneVio.Services.Configuration;
using CalneVio.Services.Tasks;
using CalneVio.Common;
using Torrora.Common.Utilities;
using System.Windows;
using CalneVio.Shell.Model;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    class SelectedDeviceStatusViewModel : ViewModelBase
    {
        /// <summary>
        /// Device Status Content
        /// </summary>
        private DeviceImageViewModel _deviceStatusContent = null;

        public DeviceImageViewModel DeviceStatusContent
        {
            get 
            {
                return _deviceStatusContent;
            }

            internal set
            {
                _deviceStatusContent = value;
                // The string must match the property name exactly, or bound views will not
                // refresh.
                OnPropertyChanged("DeviceStatusContent");
            }
        }

        /// <summary>
        /// Set the device image view model to render the selected device's image content,
        /// or clear it when no device is selected.
        /// </summary>
        public void SetSelectedDevice(IDevice device)
        {
            if (device != null)
            {
                // A new image view model is built on every call, even when the same device is
                // passed again.
                DeviceStatusContent = new DeviceImageViewModel(device);
            }
            else
            {
                DeviceStatusContent = null;
            }
        }

        public void ResetDeviceTransitionStatus()
        {
            // Clears through the property setter rather than the field, so the view is notified of
            // the empty status.
            DeviceTransitionStatus = null;
        }

        /// <summary>
        /// Device transition status
        /// </summary>
        private string _deviceTransitionStatus = null;

        public string DeviceTransitionStatus
        {
            get 
            {
                return _deviceTransitionStatus;
            }

            internal set
            {
                _deviceTransitionStatus = value;
                OnPropertyChanged("DeviceTransitionStatus");
            }
        }

    }
}
