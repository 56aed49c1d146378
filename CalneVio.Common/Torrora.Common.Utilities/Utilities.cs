using System;
using System.Diagnostics;
using System.IO;

namespace Torrora.Common.Utilities
{
    public static class Utilities
    {
        /// <summary>
        /// The installed components whose versions the programs log.
        /// </summary>
        public enum InstalledComponents
        {
            Desktop,
            DeviceManager,
            BBDevMgr,
            SerialUsb,
            BBUSB,
            BBRNDIS
        }

        /// <summary>
        /// True for a 32-bit process on 64-bit Windows.
        /// </summary>
        public static bool IsWow64Process
        {
            // A 64-bit process and a 32-bit one on 32-bit Windows both give false.
            get { return Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess; }
        }

        /// <summary>
        /// The file version of an installed component, or "not installed".
        /// </summary>
        public static string GetFileInfo(InstalledComponents component)
        {
            // a 32-bit process on 64-bit Windows sees the native system folder as Sysnative (System32 is redirected)
            string system = IsWow64Process ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative") : Environment.GetFolderPath(Environment.SpecialFolder.System);
            // The drivers are looked up under the native system folder chosen above, so a 32-bit
            // process is not redirected.
            string drivers = Path.Combine(system, "drivers");
            // This follows the process's bitness: a 32-bit process on 64-bit Windows gets the x86
            // Common Files folder.
            string common = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "ZalroLia");
            string path;
            switch (component)
            {
                case InstalledComponents.Desktop:
                    // The desktop executable is looked for beside this program, not under Common
                    // Files.
                    path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JaltaDex.exe");
                    break;
                case InstalledComponents.DeviceManager:
                    path = Path.Combine(common, "DeviceManager.exe");
                    break;
                case InstalledComponents.BBDevMgr:
                    path = Path.Combine(common, "BBDevMgr.exe");
                    break;
                case InstalledComponents.SerialUsb:
                    path = Path.Combine(drivers, "BBSerUsb.sys");
                    break;
                case InstalledComponents.BBUSB:
                    path = Path.Combine(drivers, "BBUsb.sys");
                    break;
                // BBRNDIS and any value outside the enum both land here.
                default:
                    path = Path.Combine(drivers, "BBRndis.sys");
                    break;
            }
            // The reply always starts with the path, followed either by the file version or by
            // "not installed". A file with no version resource ends after the space.
            return File.Exists(path) ? path + " " + FileVersionInfo.GetVersionInfo(path).FileVersion : path + " not installed";
        }
    }
}
