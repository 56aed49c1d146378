/*
 * The device and which attribute changed, for a device attribute change event.
 */
namespace CalneVio.Services.Device.Events
{
    public interface IDeviceAttributeChangedEventData
    {
        IDevice Device { get; }
        DeviceAttributeChangeItem ChangedAttribute { get; }
    }
}
