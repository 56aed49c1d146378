namespace CalneVio.Services.Device
{
    /// <summary>A device that came back as another (after an OS upgrade or a reset, say).</summary>
    public interface IDeviceTransitionEventData
    {
        IDevice OriginalDevice { get; }
        IDevice NewDevice { get; }
    }
}
