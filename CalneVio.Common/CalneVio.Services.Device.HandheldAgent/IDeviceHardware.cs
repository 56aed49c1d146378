/*
 * Hardware facts reported by a device's handheld agent service.
 */
namespace CalneVio.Services.Device.HandheldAgent
{
    public interface IDeviceHardware
    {
        /// <summary>Bytes.</summary>
        ulong FlashSize { get; }
    }
}
