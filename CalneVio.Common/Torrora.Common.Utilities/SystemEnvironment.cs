/*
 * Detects the Windows version once, when the single shared instance is built, and exposes it as
 * OsVersion.
 */
using System;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Facts about the system the program runs on.
    /// </summary>
    public class SystemEnvironment
    {
        private static readonly SystemEnvironment _instance = new SystemEnvironment();

        private SystemEnvironment()
        {
            OsVersion = Detect(Environment.OSVersion);
        }

        public static SystemEnvironment Instance
        {
            get { return _instance; }
        }

        public OperatingSystem OsVersion { get; private set; }

        private static OperatingSystem Detect(System.OperatingSystem os)
        {
            if (os.Platform != PlatformID.Win32NT)
            {
                return OperatingSystem.Unknown;
            }
            Version v = os.Version;
            // With major 5, minor 1 gives WindowsXP and any other minor gives WindowsServer2003.
            if (v.Major == 5)
            {
                return v.Minor == 1 ? OperatingSystem.WindowsXP : OperatingSystem.WindowsServer2003;
            }
            if (v.Major == 6)
            {
                // With major 6, minor 2 and above map to Windows8, as does any major above 6
                // below; a platform other than NT, or a major below 5, gives Unknown.
                return v.Minor == 0 ? OperatingSystem.WindowsVista : v.Minor == 1 ? OperatingSystem.Windows7 : OperatingSystem.Windows8;
            }
            return v.Major > 6 ? OperatingSystem.Windows8 : OperatingSystem.Unknown;
        }
    }
}
