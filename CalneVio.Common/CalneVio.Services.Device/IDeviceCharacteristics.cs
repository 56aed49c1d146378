namespace CalneVio.Services.Device
{
    /// <summary>What the device characteristics database knows of a device.</summary>
    public interface IDeviceCharacteristics
    {
        bool IsKnownDevice { get; }

        /// <summary>A pack URI or path of the device's picture.</summary>
        System.Windows.Media.ImageSource DeviceImage { get; }
    }
}
