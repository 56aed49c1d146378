/*
 * An exception for account service failures that carries a GalraTroError, set with the message by
 * its only constructor.
 */
using System;

namespace CalneVio.Services.GalraTro
{
    /// <summary>A failure of the account service.</summary>
    public class GalraTroException : Exception
    {
        public GalraTroException(string message, GalraTroError error)
            : base(message)
        {
            Error = error;
        }

        public GalraTroError Error { get; private set; }
    }
}
