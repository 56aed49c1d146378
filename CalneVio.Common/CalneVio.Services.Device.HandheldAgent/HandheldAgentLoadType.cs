namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>Which part of the device's agent to load.</summary>
    public enum HandheldAgentLoadType
    {
        LowLevelService,
        Additional
    }
}
