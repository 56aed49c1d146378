namespace CalneVio.Shell.Interfaces
{
    using System;

    /// <summary>
    /// Tells a device whether it may connect automatically in the background.
    /// </summary>
    public interface IDeviceConnectionManager
    {
        bool AutoConnectionEnabled { get; }

        /// <summary>
        /// Raised when AutoConnectionEnabled changes; read the property again for the new value.
        /// </summary>
        event EventHandler OnAutoConnectionEnabledUpdate;
    }
}
