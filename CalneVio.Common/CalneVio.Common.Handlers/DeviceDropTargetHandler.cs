/*
 * Lets a device accept dropped data only when the data is IDeviceDropData and reports that it can
 * go to this device. Drop repeats that check before executing, so data that CanDrop refuses is
 * ignored.
 */
namespace CalneVio.Common.Handlers
{
    using CalneVio.Services.Device;

    /// <summary>
    /// Hands data dropped on a device's tab to that device.
    /// </summary>
    public class DeviceDropTargetHandler : IDropTargetHandler
    {
        private readonly IDevice _device;

        public DeviceDropTargetHandler(IDevice device)
        {
            _device = device;
        }

        public bool CanDrop(object data)
        {
            var dropData = data as IDeviceDropData;
            return dropData != null && dropData.CanDropExecute(_device);
        }

        public void Drop(object data)
        {
            if (CanDrop(data))
            {
                ((IDeviceDropData)data).DropExecute(_device);
            }
        }
    }
}
