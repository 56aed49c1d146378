namespace CalneVio.Shell.ViewModel
{
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.Device;

    /// <summary>
    /// Lays out content that blocks a device's view.
    /// </summary>
    public class BlockedStateCommonViewModel : ApplicationWireframeContentViewModel
    {
        /// <summary>
        /// Pairs the blocking content with its device. Both are set once, and Device has no public
        /// setter.
        /// </summary>
        public BlockedStateCommonViewModel(IDevice device, ApplicationContentViewModel content)
        {
            Device = device;
            MainContent = content;
        }

        public IDevice Device { get; private set; }
    }
}
