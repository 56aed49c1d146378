using System;
using System.ComponentModel;

namespace CalneVioHelper.Common
{
    /// <summary>
    /// The tray helper's hidden window, as its plug-in modules see it.
    /// </summary>
    public interface IDesktopHelperWindow
    {
        /// <summary>Raised before the helper exits; a handler may cancel.</summary>
        event EventHandler<CancelEventArgs> Exiting;

        /// <summary>Raised when the helper exits.</summary>
        event EventHandler ApplicationExit;
    }
}
