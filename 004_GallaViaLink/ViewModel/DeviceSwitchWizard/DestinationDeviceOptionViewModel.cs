/*
 * Option screen for picking the destination device; the localized defaults set here are shown
 * whenever the caption or explain text is otherwise null or empty.
 */
using CalneVio.Common.ViewModel;
using CalneVio.Shell.Resources;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    internal class DestinationDeviceOptionViewModel : DeviceOperationOptionViewModel
    {
        public DestinationDeviceOptionViewModel()
        {
            DefaultCaptionText = Language.DestinationDeviceSelectionHeadline;
            DefaultExplainText = Language.DestinationDeviceSelectionDescription;
        }
    }
}
