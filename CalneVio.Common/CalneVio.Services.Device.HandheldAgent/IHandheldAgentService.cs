namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>The agent on the device that reports its status and hardware.</summary>
    public interface IHandheldAgentService
    {
        IDeviceStatus GetDeviceStatus();
        IDeviceHardware GetDeviceHardware();
    }
}
