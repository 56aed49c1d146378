using CalneVio.Services.Device;

namespace CalneVio.Services.Interfaces
{
    /// <summary>
    /// The desktop program's management of the devices: a part that needs the devices to itself (a wizard, say)
    /// takes control, which stops the automatic connections, and releases it with the token it got.
    /// </summary>
    public interface IDesktopDeviceManager
    {
        object AcquireDesktopDeviceManagementControl();
        void ReleaseDesktopDeviceManagementControl(object token);
        void RequestBrickedDeviceReconnection(IDevice device);
    }
}
