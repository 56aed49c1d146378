namespace CalneVio.Services.Device
{
    /// <summary>Where a device's connection stands.</summary>
    public enum DeviceState
    {
        Disconnected,
        Connecting,
        HandshakeComplete,
        PasswordRequired
    }
}
