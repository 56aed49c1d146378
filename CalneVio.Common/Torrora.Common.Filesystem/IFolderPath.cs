namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// A full path of a folder.
    /// </summary>
    public interface IFolderPath : IFullPath
    {
        /// <summary>A path below this folder: a file path for IFilePath, a folder path for IFolderPath.</summary>
        T Combine<T>(params string[] parts) where T : IFullPath;

        /// <summary>A file or folder of the given name in this folder.</summary>
        T CombineWithFileName<T>(string name) where T : IFullPath;

        bool IsFolderExists { get; }

        /// <summary>Whether the path is one a folder can have.</summary>
        PathValidationResult ValidatePath();

        /// <summary>Deletes the folder; false when it could not.</summary>
        bool TryDelete(FolderDeleteOptions options);

        /// <summary>Moves the folder to the destination path; false when it could not.</summary>
        bool TryMove(IFolderPath destination);

        /// <summary>Creates the folder when it does not exist.</summary>
        void EnsureExists();
    }
}
