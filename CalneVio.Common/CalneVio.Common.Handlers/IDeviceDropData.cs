namespace CalneVio.Common.Handlers
{
    using CalneVio.Services.Device;

    /// <summary>
    /// Data dragged from the desktop that a device can take.
    /// </summary>
    public interface IDeviceDropData
    {
        bool CanDropExecute(IDevice device);

        void DropExecute(IDevice device);
    }
}
