namespace CalneVio.Shell.ViewModel
{
    using CalneVio.Common.ViewModel;

    /// <summary>
    /// The desktop's remote file access tab: the folders shared with the account's devices.
    /// </summary>
    public class DesktopRemoteFileAccessViewModel : ApplicationContentViewModel
    {
        /// <summary>
        /// Keeps the shared device controller and creates a separate remote access settings view
        /// model for each instance.
        /// </summary>
        public DesktopRemoteFileAccessViewModel(DeviceViewContentController viewContentController)
        {
            ViewContentController = viewContentController;
            RemoteAccessSettings = new RemoteAccessSettingViewModel();
        }

        public DeviceViewContentController ViewContentController { get; private set; }

        public RemoteAccessSettingViewModel RemoteAccessSettings { get; private set; }
    }
}
