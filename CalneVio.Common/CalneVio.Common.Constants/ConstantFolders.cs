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

        public static readonly IFolderPath LogFileLocation = ApplicationData.Combine<IFolderPath>("Logs");
    }
}
