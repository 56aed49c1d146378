using Torrora.Common.Filesystem;

namespace CalneVio.Services.Interfaces
{
    /// <summary>A shared folder and how it is shared.</summary>
    public class RemoteSharedFolderProperties
    {
        public IFolderPath FolderPath { get; set; }
        public bool ReadWriteAccess { get; set; }
        public bool Hidden { get; set; }
    }
}
