using System;
using System.Collections.Generic;
using System.Linq;

namespace CalneVio.Common
{
    /// <summary>
    /// While it lives, the application should not exit or let Windows shut down; its reason tells the user why.
    /// </summary>
    public sealed class ScopedShutdownBlocker : IDisposable
    {
        private static readonly List<ScopedShutdownBlocker> Active = new List<ScopedShutdownBlocker>();

        public ScopedShutdownBlocker(string reason)
        {
            Reason = reason;
            lock (Active)
            {
                Active.Add(this);
            }
        }

        public string Reason { get; private set; }

        public static bool IsShutdownBlocked
        {
            get { lock (Active) { return Active.Count > 0; } }
        }

        /// <summary>The reasons of the blockers alive, oldest first.</summary>
        public static IList<string> Reasons
        {
            get { lock (Active) { return Active.Select(b => b.Reason).ToList(); } }
        }

        public void Dispose()
        {
            lock (Active)
            {
                Active.Remove(this);
            }
        }
    }
}
