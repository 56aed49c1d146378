namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// A full path of a file.
    /// </summary>
    public interface IFilePath : IFullPath
    {
        /// <summary>Starts the file as a process.</summary>
        void StartProcess();

        void Delete();

        /// <summary>The same file under the ancestor renamed (the ancestor folder is not moved).</summary>
        IFilePath RenameAncestor(IFolderPath ancestor, string newName);
    }
}
