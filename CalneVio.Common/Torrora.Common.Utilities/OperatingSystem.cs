namespace Torrora.Common.Utilities
{
    /// <summary>
    /// The Windows versions the programs tell apart.
    /// </summary>
    public enum OperatingSystem
    {
        Unknown,
        WindowsXP,
        WindowsServer2003,
        WindowsVista,
        Windows7,
        Windows8
    }
}
