namespace CalneVio.Shell.ViewModel
{
    using System;

    /// <summary>
    /// What a device's view shows about it; several can hold at once.
    /// </summary>
    [Flags]
    public enum DeviceState
    {
        /// <summary>
        /// Zero is the absence of every other flag, never combined.
        /// </summary>
        Normal = 0,
        Connecting = 1,
        PasswordRequired = 2,
        Working = 4,
        NotSupported = 8
    }
}
