using Microsoft.Practices.Prism.Events;

namespace CalneVio.Services.Device
{
    /// <summary>Published when a device becomes usable again or stops being usable (Inoperative).</summary>
    public class DeviceInoperativeUpdateEvent : CompositePresentationEvent<IDevice>
    {
    }
}
