/*
 * An exception for device connection failures that carries a DeviceConnectionErrorCode along with
 * the message. Both constructors set the code, and the second also keeps the underlying exception
 * as InnerException.
 */
using System;

namespace CalneVio.Services.Device
{
    /// <summary>A failure to connect to a device or to use its connection.</summary>
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(DeviceConnectionErrorCode errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public DeviceConnectionException(DeviceConnectionErrorCode errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public DeviceConnectionErrorCode ErrorCode { get; private set; }
    }
}
