using System.Threading;

namespace CalneVio.Services.Device
{
    /// <summary>Work on a device, run once the device is acquired (or not: see the result).</summary>
    public delegate void DeviceOperation(IDevice device, CancellationToken token, DeviceAcquireResult result);
}
