namespace CalneVio.Services.Device.Events
{
    /// <summary>Which attribute of a device changed.</summary>
    public enum DeviceAttributeChangeItem
    {
        Cancelable,
        ConnectionInfoAvailable,
        GallaViaAppsVersion
    }
}
