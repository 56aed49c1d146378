namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// A balloon for the tray icon: custom content, or a title and a message.
    /// </summary>
    public class BalloonDisplayRequest
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public object CustomBalloon { get; set; }
    }
}
