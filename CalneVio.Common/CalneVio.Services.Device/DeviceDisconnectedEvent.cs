using Microsoft.Practices.Prism.Events;

namespace CalneVio.Services.Device
{
    /// <summary>Published when a device is detached.</summary>
    public class DeviceDisconnectedEvent : CompositePresentationEvent<IDevice>
    {
    }
}
