namespace CalneVio.Services.Device
{
    public enum DeviceOsType
    {
        Unknown,
        /// <summary>A legacy device (OS 7 and before), managed by the previous desktop software.</summary>
        Legacy,
        /// <summary>A legacy device that this software manages.</summary>
        LegacyNormal,
        Os7_9,
        Os10OrAbove,
        QNX,
        Torrora,
        Android,
        /// <summary>A device in its boot loader.</summary>
        JtagLoader
    }
}
