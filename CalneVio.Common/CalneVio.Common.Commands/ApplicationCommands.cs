using Microsoft.Practices.Prism.Commands;

namespace CalneVio.Common.Commands
{
    /// <summary>
    /// The application's commands: a part registers its handler, any part executes them.
    /// </summary>
    public static class ApplicationCommands
    {
        /// <summary>The application is exiting.</summary>
        public static readonly CompositeCommand ApplicationExiting = new CompositeCommand();

        /// <summary>The application is releasing its resources.</summary>
        public static readonly CompositeCommand ApplicationDispose = new CompositeCommand();

        /// <summary>Forget a device (parameter: the IDevice).</summary>
        public static readonly CompositeCommand ApplicationForgetDevice = new CompositeCommand();

        /// <summary>Ask the updater for a check ("/noprogress": silently).</summary>
        public static readonly CompositeCommand CheckForUpdatesCommand = new CompositeCommand();

        /// <summary>Each part that moves data between devices enlists in the device switch (parameter: the coordinator).</summary>
        public static readonly CompositeCommand EnlistDeviceSwitchingCommand = new CompositeCommand();

        /// <summary>Show help (parameter: the HelpType).</summary>
        public static readonly CompositeCommand HelpWindowCommand = new CompositeCommand();

        /// <summary>Create the desktop log for a problem report.</summary>
        public static readonly CompositeCommand ReportBugCommand = new CompositeCommand();
    }
}
