using Microsoft.Practices.Prism.Events;

namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// Published to show a balloon at the tray icon.
    /// </summary>
    public class BalloonDisplayRequestEvent : CompositePresentationEvent<BalloonDisplayRequest>
    {
    }
}
