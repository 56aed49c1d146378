using Microsoft.Practices.Prism.Events;

namespace CalneVio.Services.Device.Events
{
    /// <summary>Published when an attribute of a device changes.</summary>
    public class DeviceAttributesChangedEvent : CompositePresentationEvent<IDeviceAttributeChangedEventData>
    {
    }
}
