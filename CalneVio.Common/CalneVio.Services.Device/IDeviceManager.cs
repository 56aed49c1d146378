using System;
using System.Collections.Generic;

namespace CalneVio.Services.Device
{
    /// <summary>The devices the computer knows, attached or not.</summary>
    public interface IDeviceManager
    {
        IEnumerable<IDevice> KnownDevices { get; }

        IEnumerable<IDevice> GetDevices(Func<IDevice, bool> filter);
    }
}
