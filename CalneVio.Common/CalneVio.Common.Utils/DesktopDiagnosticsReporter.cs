using System;
using System.IO;
using System.IO.Compression;
using CalneVio.Common.Constants;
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

        /// <summary>
        /// Puts the program's logs, and the device logs' information, into the archive given (when one is).
        /// </summary>
        /// <param name="showUserInterface">show the archive to the user when done</param>
        /// <param name="desktopLogZipFileName">the archive to write, or null for none</param>
        /// <param name="deviceLogInformation">what the device logs are, written into the archive</param>
        /// <param name="extraFiles">more files for the archive, or null</param>
        public static void LaunchDesktopDiagnosticReporter(bool showUserInterface, string desktopLogZipFileName, string deviceLogInformation, string[] extraFiles)
        {
            if (string.IsNullOrEmpty(desktopLogZipFileName))
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(desktopLogZipFileName));
            using (ZipArchive archive = ZipFile.Open(desktopLogZipFileName, ZipArchiveMode.Create))
            {
                string logs = ConstantFolders.LogFileLocation.NativePath;
                if (Directory.Exists(logs))
                {
                    foreach (string file in Directory.GetFiles(logs))
                    {
                        // The logs are still open for writing: read them shared.
                        using (FileStream source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (Stream entry = archive.CreateEntry(Path.GetFileName(file)).Open())
                        {
                            source.CopyTo(entry);
                        }
                    }
                }
                foreach (string file in extraFiles ?? new string[0])
                {
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
                }
                using (StreamWriter info = new StreamWriter(archive.CreateEntry("DeviceLogs.txt").Open()))
                {
                    info.Write(deviceLogInformation ?? "");
                }
            }
            if (showUserInterface)
            {
                System.Diagnostics.Process.Start(Path.GetDirectoryName(desktopLogZipFileName));
            }
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionLog.Fatal("Unhandled exception", e.ExceptionObject as Exception);
        }
    }
}
