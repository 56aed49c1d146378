namespace CalneVio.Services.Device
{
    /// <summary>Texts a device client may give for the work it does on a device.</summary>
    public enum DeviceClientOperationContextString
    {
        OperationName,
        OperationInProgress,
        OperationBlocked
    }
}
