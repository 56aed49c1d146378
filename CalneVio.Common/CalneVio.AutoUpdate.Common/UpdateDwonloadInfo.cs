using System.Collections.Generic;

namespace CalneVio.AutoUpdate.Common
{
    /// <summary>
    /// An available update, as the updater hands it to the desktop program.
    /// </summary>
    public class UpdateDwonloadInfo
    {
        public string GUID { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// True when the updater has already downloaded the files.
        /// </summary>
        public bool Downloaded { get; set; }

        public List<UpdateFileInfo> FileInfoList { get; set; }
    }
}
