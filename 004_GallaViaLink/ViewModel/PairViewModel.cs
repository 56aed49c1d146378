namespace CalneVio.Shell.ViewModel
{
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.Device;

    /// <summary>
    /// The wireless pairing part of a device's settings, shown when policy allows it.
    /// </summary>
    public class PairViewModel : ViewModelBase
    {
        /// <summary>
        /// Device is set only here; the private setter keeps it fixed afterwards.
        /// </summary>
        public PairViewModel(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; private set; }
    }
}
