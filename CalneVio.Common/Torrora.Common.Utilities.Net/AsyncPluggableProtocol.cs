using System;
using System.Collections.Generic;

namespace Torrora.Common.Utilities.Net
{
    /// <summary>
    /// Handlers for URL schemes of the program's own (a sign-in page's return URL, say): a navigation to a
    /// registered scheme goes to its handler.
    /// </summary>
    public static class AsyncPluggableProtocol
    {
        public class RegisteredProtocol
        {
            internal RegisteredProtocol(string scheme, Action<string> handler)
            {
                Scheme = scheme;
                Handler = handler;
            }

            public string Scheme { get; private set; }
            internal Action<string> Handler { get; private set; }
        }

        public static class ProtocolFactory
        {
            private static readonly List<RegisteredProtocol> Registered = new List<RegisteredProtocol>();

            public static RegisteredProtocol Register(string scheme, Action<string> handler)
            {
                RegisteredProtocol protocol = new RegisteredProtocol(scheme, handler);
                lock (Registered)
                {
                    Registered.Add(protocol);
                }
                return protocol;
            }

            public static void Unregister(RegisteredProtocol protocol)
            {
                lock (Registered)
                {
                    Registered.Remove(protocol);
                }
            }

            /// <summary>Hands the URL to the last handler registered for its scheme; false when none is.</summary>
            public static bool Handle(string url)
            {
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    return false;
                }
                RegisteredProtocol protocol;
                lock (Registered)
                {
                    protocol = Registered.FindLast(p => string.Equals(p.Scheme, uri.Scheme, StringComparison.OrdinalIgnoreCase));
                }
                if (protocol == null)
                {
                    return false;
                }
                protocol.Handler(url);
                return true;
            }
        }
    }
}
