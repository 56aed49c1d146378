using System.Diagnostics;
using System.Linq;
using System.Security.Principal;

namespace CalneVio.Common.Utils
{
    /// <summary>Elevation (UAC) of this process and of the COM servers it talks to.</summary>
    public static class UacHelper
    {
        public static bool IsCurrentProcessElevated
        {
            get { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
        }

        /// <summary>The processes of that name, whatever their case.</summary>
        public static Process[] GetProcessesByNameEx(string processName)
        {
            return Process.GetProcesses().Where(p => string.Equals(SafeName(p), processName, System.StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>
        /// False when the COM server runs and this process could not reach it: it runs under another user
        /// (elevated apart from us) than this process does.
        /// </summary>
        public static bool IsCOMServerElevationCompatible(string serverProcessName)
        {
            Process[] servers = GetProcessesByNameEx(serverProcessName);
            try
            {
                return servers.Length == 0 || servers.All(ProcessHelper.IsProcessOfThisUser);
            }
            finally
            {
                foreach (Process server in servers)
                {
                    server.Dispose();
                }
            }
        }

        private static string SafeName(Process process)
        {
            try
            {
                return process.ProcessName;
            }
            catch (System.InvalidOperationException)
            {
                return null;
            }
        }
    }
}
