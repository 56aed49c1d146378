namespace CalneVio.Shell.Interfaces
{
    using CalneVio.Common.Dialogs;
    using CalneVio.Services.Device;

    /// <summary>
    /// A device's view as the main window and the device list see it.
    /// </summary>
    public interface IDeviceViewModel
    {
        IDevice Device { get; }

        /// <summary>
        /// Asks the view to select the operation tab identified by id.
        /// </summary>
        void RequestOperationTabSelection(string id);

        void ShowDialog(DesktopEmbeddedViewModelBase viewModel);

        void ChangeShowHiddenDevices();

        void SelectThisDevice();
    }
}
