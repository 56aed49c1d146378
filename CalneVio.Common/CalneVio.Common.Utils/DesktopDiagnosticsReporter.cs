using System;
using log4net;

namespace CalneVio.Common.Utils
{
    /// <summary>
    /// Reports the program's failures to the exception log.
    /// </summary>
    public static class DesktopDiagnosticsReporter
    {
        private static readonly ILog ExceptionLog = LogManager.GetLogger("Exception");

        /// <summary>
        /// From now on an unhandled exception is written to the exception log before the program ends.
        /// </summary>
        public static void InitializeDesktopDiagnosticReporter()
        {
            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionLog.Fatal("Unhandled exception", e.ExceptionObject as Exception);
        }
    }
}
