/*
 * Reasons a connection to a device failed, carried in DeviceConnectionException.ErrorCode.
 */
namespace CalneVio.Services.Device
{
    /// <summary>Why a connection to a device failed.</summary>
    public enum DeviceConnectionErrorCode
    {
        /// <summary>
        /// Unknown is the zero value, so an unset code reads as Unknown.
        /// </summary>
        Unknown,
        DeviceDisconnected,
        DeviceLocked,
        PasswordRequired,
        DeviceNotConfigured,
        OobeRequired,
        CharacteristicsUpdateRequired,
        DeviceUnsupported,
        DmServiceStopFailure,
        Cancelled
    }
}
