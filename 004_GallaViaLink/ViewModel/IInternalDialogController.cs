namespace CalneVio.Shell.ViewModel
{
    using System.Collections.ObjectModel;
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.Device;

    /// <summary>
    /// The dialogs that a wizard shows: the global ones and those of its active device.
    /// </summary>
    public interface IInternalDialogController
    {
        ObservableCollection<EmbeddedContentViewModel> DialogCollection { get; }

        /// <summary>
        /// Chooses which device's dialogs appear in DialogCollection alongside the global ones.
        /// </summary>
        void SetActiveDeviceDialogs(IDevice device);
    }
}
