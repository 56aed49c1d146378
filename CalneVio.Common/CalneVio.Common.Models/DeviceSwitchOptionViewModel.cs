using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;

namespace CalneVio.Common.Models
{
    /// <summary>
    /// A participant's options on one side of the device switch: the page's texts and content, whether the
    /// content is ready, and the checks of a device before the switch.
    /// </summary>
    public abstract class DeviceSwitchOptionViewModel : ViewModelBase
    {
        private bool _isOptionContentReady;

        public string OptionCaptionText { get; protected set; }
        public string OptionExplainText { get; protected set; }
        public ViewModelBase OptionContent { get; protected set; }

        public bool IsOptionContentReady
        {
            get { return _isOptionContentReady; }
            protected set
            {
                _isOptionContentReady = value;
                OnPropertyChanged("IsOptionContentReady");
            }
        }

        /// <summary>Checks the device at the stage; a warning when the user must be told, else null.</summary>
        public abstract DeviceSelectionWarning DoPreflightCheck(DeviceSwitchPreflightCheckStage stage, IDevice device);
    }
}
