/*
 * Progress view model for the destination device; adds nothing to DeviceOperationProgressViewModel
 * and only runs its constructor, which sets up the cancellable aggregate progress.
 */
using CalneVio.Common.Models;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    internal class DestinationDeviceOperationProgressViewModel : DeviceOperationProgressViewModel
    {
        public DestinationDeviceOperationProgressViewModel()
            : base()
        {
        }
    }
}
