namespace CalneVio.Shell.ViewModel
{
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.GalraTro;

    /// <summary>
    /// One of the signed-in account's devices in the remote file access list.
    /// </summary>
    public class RemoteAccessDeviceViewModel : ViewModelBase
    {
        /// <summary>
        /// Wraps one peer device. Device is set only here and raises no change notification.
        /// </summary>
        public RemoteAccessDeviceViewModel(PrincipalPeerDevice device)
        {
            Device = device;
        }

        public PrincipalPeerDevice Device { get; private set; }
    }
}
