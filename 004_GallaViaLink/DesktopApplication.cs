namespace CalneVio.Shell
{
    using Unity;

    /// <summary>
    /// The running desktop program as its parts see it: the container (the one App.Resolver holds) and whether it is exiting.
    /// </summary>
    internal static class DesktopApplication
    {
        /// <summary>
        /// Shared container for resolving services; null until something assigns it.
        /// </summary>
        public static IUnityContainer Resolver { get; set; }

        public static bool IsExiting { get; set; }
    }
}
