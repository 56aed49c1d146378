using Microsoft.Practices.Prism.Events;

namespace CalneVio.Services.Device
{
    /// <summary>Published when a device comes back as another.</summary>
    public class DeviceTransitionEvent : CompositePresentationEvent<IDeviceTransitionEventData>
    {
    }
}
