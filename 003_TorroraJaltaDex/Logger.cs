namespace CalneVio.AutoUpdate
{
    using System;
    using System.IO;
    using log4net;
    using log4net.Config;
    using Torrora.Common.Filesystem;
    using CalneVio.Common.Constants;

    /// <summary>
    /// Logger setup
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Default logger name
        /// </summary>
        private const string DefaultLoggerName = "AutoUpdate";

        /// <summary>
        /// Ext name
        /// </summary>
        private const string LogExtension = ".log";

        /// <summary>
        /// Initializes the Logger
        /// <param name="configFilePath">Path to config file.</param>
        /// </summary>
        public static void Initialize(IFullPath configFilePath)
        {
            // Every failure is swallowed. Log then keeps its previous value, which is null if no
            // Initialize call has succeeded.
            try
            {
                // Set before Configure so an appender whose path uses %property{AutoUpdateLogPath}
                // sees it when it is activated.
                log4net.GlobalContext.Properties["AutoUpdateLogPath"] = ConstantFolders.LogFileLocation.Combine<IFilePath>("AutoUpdate.log").OriginalPath;
                XmlConfigurator.Configure(new FileInfo(configFilePath.OriginalPath));
                ILog log = CreateLogger(DefaultLoggerName);

                Log = log;
            }
            catch (Exception)
            {
                //If not log any message, we can't do anything.
            }
        }

        /// <summary>
        /// Initializes the Logger
        /// <param name="configFilePath">Path to config file.</param>
        /// </summary>
        public static void Initialize(IFullPath configFilePath, string logFilePath)
        {
            try
            {
                // Example: "C:\Logs" becomes "C:\Logs\AutoUpdate.log". A trailing separator on the
                // argument leads to a doubled backslash.
                log4net.GlobalContext.Properties["AutoUpdateLogPath"] = logFilePath + "\\AutoUpdate.log";
                XmlConfigurator.Configure(new FileInfo(configFilePath.OriginalPath));
                ILog log = CreateLogger(DefaultLoggerName);

                Log = log;
            }
            catch (Exception)
            {
                //If not log any message, we can't do anything.
            }
        }

        /// <summary>
        /// Gets the log.
        /// </summary>
        /// <value>
        /// The log.
        /// </value>
        public static ILog Log
        {
            get;
            // Assigned only by a successful Initialize call.
            private set;
        }

        /// <summary>
        /// Creates the logger.
        /// </summary>
        /// <param name="loggerName">Name of the logger.</param>
        /// <returns>A configured ILog.</returns>
        private static ILog CreateLogger(string loggerName)
        {
            ILog logger = LogManager.GetLogger(loggerName);

            // Guards against a missing logger so Initialize fails inside its own try block, not
            // later at a call site.
            if (logger == null)
            {
                throw new InvalidOperationException(string.Format("No logger available with name {0}", loggerName));
            }

            return logger;
        }
    }
}
