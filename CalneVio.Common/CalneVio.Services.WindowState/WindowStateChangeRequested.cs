using Microsoft.Practices.Prism.Events;

namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// Published when the desktop program's window state changes or is asked to change.
    /// </summary>
    public class WindowStateChangeRequested : CompositePresentationEvent<DesktopWindowState>
    {
    }
}
