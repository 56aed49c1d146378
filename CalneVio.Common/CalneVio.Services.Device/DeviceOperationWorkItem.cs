/*
 * Wraps one device operation as a scheduler work item. Execute checks, in order, cancellation,
 * attachment and online state, and transport support. It then calls the operation with that
 * outcome in every case, so the operation itself must handle results other than Success.
 */
using System.Threading;
using CalneVio.Services.Common.Scheduler;
using Torrora.Common.Utilities;

namespace CalneVio.Services.Device
{
    /// <summary>
    /// Work on a device: when run it acquires the device (attached, online when required, the transport
    /// supported, not cancelled) and calls the operation with the result.
    /// </summary>
    internal class DeviceOperationWorkItem : IWorkItem
    {
        private readonly IDevice _device;
        private readonly TransportType _transport;
        private readonly bool _requireOnline;
        private readonly DeviceOperation _operation;
        private readonly CancellationTokenSource _cancellation;

        internal DeviceOperationWorkItem(IDevice device, IDeviceClient client, string name, INotifyProgress progress, TransportType transport,
            bool requireOnline, WorkType type, DeviceOperation operation, CancellationToken token)
        {
            _device = device;
            Client = client;
            Name = name;
            Progress = progress;
            _transport = transport;
            _requireOnline = requireOnline;
            Type = type;
            _operation = operation;
            // A linked source lets both the caller's token and this item's Cancel cancel the token
            // handed to the operation. Cancel does not cancel the caller's token.
            _cancellation = CancellationTokenSource.CreateLinkedTokenSource(token);
        }

        public string Name { get; private set; }
        public WorkType Type { get; private set; }
        public INotifyProgress Progress { get; private set; }
        public IDeviceClient Client { get; private set; }
        public bool IsCompleted { get; private set; }

        public bool IsCancelled
        {
            // Progress may be null; cancellation through the progress object still counts here.
            get { return _cancellation.IsCancellationRequested || (Progress != null && Progress.IsCancelled); }
        }

        public void Execute()
        {
            try
            {
                DeviceAcquireResult result = Acquire();
                _operation(_device, _cancellation.Token, result);
            }
            finally
            {
                // IsCompleted becomes true even when the operation throws, and the exception still
                // propagates.
                IsCompleted = true;
            }
        }

        public void Cancel()
        {
            _cancellation.Cancel();
            if (Progress != null)
            {
                Progress.Cancel(this);
            }
        }

        private DeviceAcquireResult Acquire()
        {
            // Cancellation is checked first, so a cancelled item on a detached device reports
            // Cancelled, not DeviceOffline.
            if (IsCancelled)
            {
                return DeviceAcquireResult.Cancelled;
            }
            // A detached device counts as offline whatever requireOnline is. An attached device
            // that is not online passes when requireOnline is false.
            if (!_device.IsAttached || (_requireOnline && !_device.IsOnline))
            {
                return DeviceAcquireResult.DeviceOffline;
            }
            // Any and SCMANAGERMODE skip the transport check. A request for USB on a device
            // without USB support gives TransportUnavailable.
            if (_transport != TransportType.Any && _transport != TransportType.SCMANAGERMODE && !_device.TransportSupported(_transport))
            {
                return DeviceAcquireResult.TransportUnavailable;
            }
            return DeviceAcquireResult.Success;
        }
    }
}
