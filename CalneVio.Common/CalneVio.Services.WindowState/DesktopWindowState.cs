namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// The state of the desktop program's main window, as the tray helper follows it.
    /// </summary>
    public enum DesktopWindowState
    {
        Closed,
        Main,
        Minimized
    }
}
