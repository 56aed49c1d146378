using System.Diagnostics;

namespace CalneVio.Common.Utils
{
    public static class ProcessHelper
    {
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
