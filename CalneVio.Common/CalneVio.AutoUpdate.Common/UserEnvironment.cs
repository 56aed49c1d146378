using System;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.Win32;

namespace CalneVio.AutoUpdate.Common
{
    /// <summary>
    /// What the current user and process may do: Windows version, administrator rights, UAC.
    /// </summary>
    public class UserEnvironment
    {
        public UserEnvironment()
        {
            PreVista = Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major < 6;
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            ProcessElevated = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            SecurityIdentifier administrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            // With UAC on, a non-elevated administrator's token holds the Administrators group as deny-only, which Groups leaves out.
            UserAdmin = ProcessElevated || (identity.Groups != null && identity.Groups.Contains(administrators))
                || identity.Claims.Any(claim => claim.Type == ClaimTypes.DenyOnlySid && claim.Value == administrators.Value);
            using (RegistryKey policy = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System"))
            {
                UacEnabled = !PreVista && policy != null && Convert.ToInt32(policy.GetValue("EnableLUA", 0)) == 1;
            }
        }

        public bool PreVista { get; private set; }
        public bool UserAdmin { get; private set; }
        public bool UacEnabled { get; private set; }
        public bool ProcessElevated { get; private set; }
    }
}
