namespace CalneVio.Common.Models
{
    /// <summary>A participant of the device switch: its options and its operation on each device.</summary>
    public class DeviceSwitchMemberModel
    {
        public DeviceSwitchOptionViewModel SourceDeviceOptions { get; set; }
        public DeviceSwitchOptionViewModel DestinationDeviceOptions { get; set; }
        public DeviceSwitchOperationModel SourceDeviceOperationModel { get; set; }
        public DeviceSwitchOperationModel DestinationDeviceOperationModel { get; set; }
    }
}
