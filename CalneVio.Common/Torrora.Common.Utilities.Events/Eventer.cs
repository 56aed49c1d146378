/*
 * Raise helpers that call a handler only when it is not null, passing EventArgs.Empty or the given
 * args. The non-generic one is an extension method on any sender object.
 */
using System;

namespace Torrora.Common.Utilities.Events
{
    /// <summary>
    /// Raises an event when it has handlers.
    /// </summary>
    public static class Eventer
    {
        public static void Raise(this object sender, EventHandler handler)
        {
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }

        public static void Raise<TEventArgs, TArgs>(object sender, EventHandler<TEventArgs> handler, TArgs args)
            where TArgs : TEventArgs
            where TEventArgs : EventArgs
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }
    }
}
