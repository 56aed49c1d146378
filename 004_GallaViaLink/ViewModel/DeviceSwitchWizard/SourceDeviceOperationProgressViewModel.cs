/*
 * Progress view model for the source device; it adds no behaviour and only calls the
 * DeviceOperationProgressViewModel constructor, which prepares the cancellable aggregate progress.
 */
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Models;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    internal class SourceDeviceOperationProgressViewModel : DeviceOperationProgressViewModel
    {
        public SourceDeviceOperationProgressViewModel()
            : base()
        {
        }
    }
}
