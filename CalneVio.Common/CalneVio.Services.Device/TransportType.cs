namespace CalneVio.Services.Device
{
    /// <summary>How the computer reaches a device.</summary>
    public enum TransportType
    {
        Any,
        USB,
        Wifi,
        /// <summary>The service manager's own mode, which needs no data connection.</summary>
        SCMANAGERMODE
    }
}
