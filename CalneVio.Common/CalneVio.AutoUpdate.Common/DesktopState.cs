namespace CalneVio.AutoUpdate.Common
{
    /// <summary>
    /// The state of a desktop software update, as the desktop program shows it.
    /// </summary>
    public enum DesktopState
    {
        NoAvailable,
        Aailable,
        DownloadReady,
        Downloading,
        DownloadError,
        InstallReady,
        Installing,
        InstallError,
        Error
    }
}
