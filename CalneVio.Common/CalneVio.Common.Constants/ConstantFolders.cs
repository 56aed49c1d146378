using System;
using Torrora.Common.Filesystem;

namespace CalneVio.Common.Constants
{
    /// <summary>
    /// The folders that the programs of the suite share.
    /// </summary>
    public static class ConstantFolders
    {
        public const string VendorFolderName = "ZalroLia";
        public const string ProductFolderName = "GallaVia 10 Desktop";

        public static readonly IFolderPath ApplicationData =
            new FolderPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).Combine<IFolderPath>(VendorFolderName, ProductFolderName);

        public static readonly IFolderPath LocalApplicationData =
            new FolderPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)).Combine<IFolderPath>(VendorFolderName, ProductFolderName);

        public static readonly IFolderPath LogFileLocation = ApplicationData.Combine<IFolderPath>("Logs");

        /// <summary>Where the desktop log archives for problem reports go.</summary>
        public static readonly IFolderPath DesktopLogFileLocation = ApplicationData.Combine<IFolderPath>("DesktopLogs");

        /// <summary>The logs folder of the previous desktop software, cleaned with the others.</summary>
        public static readonly IFolderPath OldLogFileLocation =
            new FolderPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).Combine<IFolderPath>("Research In Motion", "BlackBerry Desktop", "Logs");

        /// <summary>The sync engine's folder of the previous desktop software, whose logs are cleaned too.</summary>
        public static readonly string OldIntellisyncPath =
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Research In Motion", "BlackBerry", "Intellisync");
    }
}
