using System;
using Microsoft.Win32;

namespace Bootstrapper
{
    public static class Util
    {
        /// <summary>
        /// True when the desktop software (Link) is installed in a version older than this installer's.
        /// </summary>
        public static bool IsOldLinkInstalled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\ZalroLia\\Common\\Installations\\Desktop 10"))
            {
                Version installed;
                // False when the key or value is missing or the value isn't a version. Example:
                // 1.9 against a build of 2.0 gives true.
                return key != null && Version.TryParse(key.GetValue("Version") as string, out installed) && installed < BuildParams.Version;
            }
        }
    }
}
