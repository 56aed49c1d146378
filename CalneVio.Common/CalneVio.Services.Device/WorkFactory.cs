using System.Threading;
using CalneVio.Services.Common.Scheduler;
using Torrora.Common.Utilities;

namespace CalneVio.Services.Device
{
    /// <summary>Makes the work items of one device.</summary>
    public class WorkFactory
    {
        private readonly IDevice _device;

        public WorkFactory(IDevice device)
        {
            _device = device;
        }

        /// <param name="client">who does the work</param>
        /// <param name="name">the work's name</param>
        /// <param name="progress">the work's progress, or null</param>
        /// <param name="transport">the transport the work needs</param>
        /// <param name="requireOnline">the work needs the device online</param>
        /// <param name="type">the kind of work</param>
        /// <param name="operation">the work, given the device and whether it was acquired</param>
        /// <param name="token">cancels the work</param>
        public IWorkItem CreateDeviceOperationWorkItem(IDeviceClient client, string name, INotifyProgress progress, TransportType transport,
            bool requireOnline, WorkType type, DeviceOperation operation, CancellationToken token)
        {
            return new DeviceOperationWorkItem(_device, client, name, progress, transport, requireOnline, type, operation, token);
        }
    }
}
