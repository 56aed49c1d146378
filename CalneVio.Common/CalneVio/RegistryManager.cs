using Microsoft.Win32;
using Torrora.Common.Utilities.RegistryManager;

namespace CalneVio
{
    /// <summary>
    /// Settings that the installer leaves in the registry.
    /// </summary>
    public static class RegistryManager
    {
        public const string DesktopKey = @"Software\ZalroLia\GallaVia 10 Desktop";

        /// <summary>The administrator's policy.</summary>
        public static DesktopPolicyBase DesktopPolicyBase
        {
            get { return new DesktopPolicyBase(); }
        }

        /// <summary>
        /// How many days the logs are kept (KeepLog under the desktop key): 0 keeps them, -1 asks to keep them
        /// as long as may be; 30 when not set.
        /// </summary>
        public static int GetKeepLog()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DesktopKey))
            {
                object value = key == null ? null : key.GetValue("KeepLog");
                return value is int ? (int)value : 30;
            }
        }

        public const string DesktopInstallationKey = @"Software\ZalroLia\Common\Installations\Desktop 10";

        /// <summary>
        /// The language (LCID) chosen in the installer, or 0 when none was recorded.
        /// </summary>
        public static int GetInstallerPrimaryLanguageID()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DesktopInstallationKey))
            {
                int languageID;
                object value = key == null ? null : key.GetValue("PrimaryLangID");
                return value != null && int.TryParse(value.ToString(), out languageID) ? languageID : 0;
            }
        }
    }
}
