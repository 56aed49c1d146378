namespace CalneVio.Shell.Interfaces
{
    using CalneVio.Common.Dialogs;

    /// <summary>
    /// A device's view as the main window and the device list see it.
    /// </summary>
    public interface IDeviceViewModel
    {
        void ShowDialog(DesktopEmbeddedViewModelBase viewModel);

        void ChangeShowHiddenDevices();

        void SelectThisDevice();
    }
}
