/*
 * Option screen for picking the source device; the localized defaults set here appear whenever the
 * caption or explain text is otherwise null or empty.
 */
using CalneVio.Common.ViewModel;
using CalneVio.Shell.Resources;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    internal class SourceDeviceOptionViewModel : DeviceOperationOptionViewModel
    {
        public SourceDeviceOptionViewModel()
        {
            DefaultCaptionText = Language.SourceDeviceSelectionHeadline;
            DefaultExplainText = Language.SourceDeviceSelectionDescription;
        }
    }
}
