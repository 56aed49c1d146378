namespace CalneVio.Common.Models
{
    /// <summary>What the user is told of a device chosen for the switch; CanContinue says whether it may be used.</summary>
    public class DeviceSelectionWarning
    {
        public bool CanContinue { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
