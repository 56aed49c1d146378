using System.IO;
using log4net;
using log4net.Config;
using Torrora.Common.Filesystem;

namespace CalneVio.Services.Logging
{
    /// <summary>
    /// Sets up log4net from the program's configuration file, with the log folder and file names as
    /// properties that the configuration uses: %property{LogFolder}, %property{DesktopLogFileName},
    /// %property{UsageLogFileName} and %property{ExceptionLogFileName}.
    /// </summary>
    public static class PlatformLogService
    {
        public static void Initialize(IFilePath configurationFile, IFolderPath logFolder)
        {
            Initialize(configurationFile, logFolder, "Desktop", "DesktopUsage", "Desktop.Exception");
        }

        public static void Initialize(IFilePath configurationFile, IFolderPath logFolder, string desktopLogFileName, string usageLogFileName, string exceptionLogFileName)
        {
            logFolder.EnsureExists();
            GlobalContext.Properties["LogFolder"] = logFolder.NativePath;
            GlobalContext.Properties["DesktopLogFileName"] = desktopLogFileName;
            GlobalContext.Properties["UsageLogFileName"] = usageLogFileName;
            GlobalContext.Properties["ExceptionLogFileName"] = exceptionLogFileName;
            XmlConfigurator.Configure(new FileInfo(configurationFile.NativePath));
        }

        public static ILog GetLogger(string name)
        {
            return LogManager.GetLogger(name);
        }
    }
}
