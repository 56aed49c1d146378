using Microsoft.Practices.Prism.Events;

namespace CalneVio.Services.Device
{
    /// <summary>Published when a device is attached.</summary>
    public class DeviceConnectedEvent : CompositePresentationEvent<IDevice>
    {
    }
}
