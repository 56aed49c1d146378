namespace CalneVio.Shell.ViewModel
{
    using System;

    /// <summary>
    /// Tells an operation tab which device it was activated for.
    /// </summary>
    public class DeviceOperationTabActivationArgs : EventArgs
    {
        /// <summary>
        /// Defaults to 0 when the raiser does not set it.
        /// </summary>
        public uint DevicePin { get; set; }
    }
}
