/*
 * Kinds of device body; Unknown is the zero value and the default.
 */
namespace CalneVio.Services.Device
{
    public enum DeviceFormFactor
    {
        Unknown,
        Handheld,
        GallaViaHandheld,
        Phone,
        PDA,
        Tablet
    }
}
