using System;
using System.Windows.Threading;

namespace CalneVio.Common.Utils
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Runs the handler on the dispatcher's thread: at once when called there, queued otherwise.
        /// </summary>
        public static void InvokeHandler(this Dispatcher dispatcher, Action handler)
        {
            if (dispatcher.CheckAccess())
            {
                handler();
            }
            else
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, handler);
            }
        }
    }
}
