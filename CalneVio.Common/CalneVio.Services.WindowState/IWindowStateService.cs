namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// The desktop program's side of the window-state link with the tray helper: it tells the helper the
    /// main window's state, and takes the helper's requests (published as WindowStateChangeRequested).
    /// </summary>
    public interface IWindowStateService
    {
        /// <summary>Tells the tray helper the main window's state.</summary>
        void NotifyWindowStateChange(DesktopWindowState windowState);
    }
}
