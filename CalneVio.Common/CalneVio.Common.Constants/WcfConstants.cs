namespace CalneVio.Common.Constants
{
    /// <summary>
    /// The names of the services the desktop program and its tray helper host for each other.
    /// </summary>
    public static class WcfConstants
    {
        /// <summary>The desktop program's service (IDesktopChannel).</summary>
        public const string DesktopChannelEndpoint = "CalneVio.Shell.DesktopChannel";
    }
}
