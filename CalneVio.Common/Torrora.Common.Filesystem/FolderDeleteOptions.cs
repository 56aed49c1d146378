namespace Torrora.Common.Filesystem
{
    public enum FolderDeleteOptions
    {
        /// <summary>Only an empty folder.</summary>
        FolderOnly,
        AllFilesAndFolders
    }
}
