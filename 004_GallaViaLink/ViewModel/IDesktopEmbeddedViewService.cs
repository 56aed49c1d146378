namespace CalneVio.Shell.ViewModel
{
    using CalneVio.Common.Dialogs;
    using CalneVio.Services.Device;

    /// <summary>
    /// Shows embedded dialogs over one device's view or over the whole window.
    /// </summary>
    public interface IDesktopEmbeddedViewService
    {
        /// <summary>
        /// The device is given either as an object or by its PIN. The global overload covers the
        /// whole window.
        /// </summary>
        bool RaiseDeviceEmbeddedView(IDevice device, DesktopEmbeddedViewModelBase viewModel);

        bool RaiseDeviceEmbeddedView(uint devicePin, DesktopEmbeddedViewModelBase viewModel);

        bool RaiseGlobalDesktopEmbeddedView(DesktopEmbeddedViewModelBase viewModel);
    }
}
