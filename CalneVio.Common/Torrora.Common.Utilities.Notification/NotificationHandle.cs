/*
 * Runs its clear action at most once. Clear and Dispose take the action and null the field before
 * calling it, so later calls do nothing.
 */
using System;

namespace Torrora.Common.Utilities.Notification
{
    /// <summary>Clears the notification it was given for.</summary>
    public class NotificationHandle : IDisposable
    {
        private Action _clear;

        public NotificationHandle(Action clear)
        {
            _clear = clear;
        }

        public void Clear()
        {
            Action clear = _clear;
            _clear = null;
            if (clear != null)
            {
                clear();
            }
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
