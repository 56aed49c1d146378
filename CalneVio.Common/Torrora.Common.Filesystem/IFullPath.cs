namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// A full path of a file or a folder.
    /// </summary>
    public interface IFullPath
    {
        /// <summary>The path as it was given.</summary>
        string OriginalPath { get; }

        /// <summary>The absolute path in the form of this system.</summary>
        string NativePath { get; }

        /// <summary>The folder that holds this path.</summary>
        IFolderPath Parent { get; }

        bool Exists { get; }
    }
}
