namespace CalneVio.Common.Models
{
    /// <summary>When a device switch participant checks the devices before it starts.</summary>
    public enum DeviceSwitchPreflightCheckStage
    {
        CONNECTED_SOURCE,
        CONNECTED_DESTINATION
    }
}
