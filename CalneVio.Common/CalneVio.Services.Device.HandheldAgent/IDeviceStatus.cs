/*
 * Status read from the device's agent: battery charge and free application space.
 */
namespace CalneVio.Services.Device.HandheldAgent
{
    public interface IDeviceStatus
    {
        /// <summary>Percent.</summary>
        int BatteryLevel { get; }

        /// <summary>Bytes.</summary>
        ulong FreeApplicationSpace { get; }
    }
}
