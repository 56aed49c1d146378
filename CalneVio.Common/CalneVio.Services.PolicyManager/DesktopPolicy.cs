using Torrora.Common.Utilities.RegistryManager;

namespace CalneVio.Services.PolicyManager
{
    /// <summary>What the administrator's policy allows the desktop software.</summary>
    public static class DesktopPolicy
    {
        /// <summary>Devices may pair with the computer over Wi-Fi (WifiDesktop policy; allowed when not set).</summary>
        public static bool WifiDesktopEnabled
        {
            get { return DesktopPolicyBase.PolicyValue("WifiDesktop", 1) != 0; }
        }
    }
}
