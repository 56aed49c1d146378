namespace CalneVio.Services.Interfaces
{
    /// <summary>The kinds of folders the computer shares with its peer devices.</summary>
    public enum RemoteFileAccessCategory
    {
        Documents,
        DeviceBackup,
        BBVL
    }
}
