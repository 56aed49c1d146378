using Microsoft.Win32;

namespace CalneVio
{
    /// <summary>
    /// Settings that the installer leaves in the registry.
    /// </summary>
    public static class RegistryManager
    {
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
