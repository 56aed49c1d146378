using System.Diagnostics;

namespace CalneVio.Common.Utils
{
    public static class ProcessHelper
    {
        /// <summary>The processes of that name, disposed with the list.</summary>
        public static DisposableList<Process> GetProcessesByName(string processName)
        {
            return new DisposableList<Process>(Process.GetProcessesByName(processName));
        }

        /// <summary>True when a process of that name runs in this user's session.</summary>
        public static bool IsProcessRunningForThisUser(string processName)
        {
            using (DisposableList<Process> processes = GetProcessesByName(processName))
            {
                return processes.Exists(IsProcessOfThisUser);
            }
        }

        /// <summary>True when the process runs in this process's session.</summary>
        public static bool IsProcessOfThisUser(Process process)
        {
            try
            {
                return process.SessionId == Process.GetCurrentProcess().SessionId;
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// True when a process of that name runs.
        /// </summary>
        public static bool IsProcessRunning(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            foreach (Process process in processes)
            {
                process.Dispose();
            }
            return processes.Length > 0;
        }
    }
}
