using Microsoft.Win32;

namespace Torrora.Common.Utilities.RegistryManager
{
    /// <summary>
    /// The administrator's policy for the desktop software (HKLM\Software\Policies\ZalroLia\GallaVia 10 Desktop).
    /// </summary>
    public class DesktopPolicyBase
    {
        public const string PolicyKey = @"Software\Policies\ZalroLia\GallaVia 10 Desktop";
        public const string InternalLogsKey = @"Software\ZalroLia\GallaVia 10 Desktop\InternalLogs";

        /// <summary>The logs stay internal (InternalLogs policy): no log archive for problem reports.</summary>
        public static bool InternalLogsEnabled
        {
            get { return PolicyValue("InternalLogs", 0) != 0; }
        }

        /// <summary>The machine is set up for internal logging (the InternalLogs key exists).</summary>
        public bool InternalLogsKeyExists
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InternalLogsKey))
                {
                    return key != null;
                }
            }
        }

        public static int PolicyValue(string name, int defaultValue)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PolicyKey))
            {
                object value = key == null ? null : key.GetValue(name);
                return value is int ? (int)value : defaultValue;
            }
        }
    }
}
