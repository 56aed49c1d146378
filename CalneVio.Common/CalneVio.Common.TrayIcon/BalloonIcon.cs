namespace CalneVio.Common.TrayIcon
{
    /// <summary>
    /// The icon of a balloon tip.
    /// </summary>
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }
}
