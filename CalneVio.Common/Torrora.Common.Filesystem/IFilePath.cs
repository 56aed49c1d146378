namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// A full path of a file.
    /// </summary>
    public interface IFilePath : IFullPath
    {
        /// <summary>Starts the file as a process.</summary>
        void StartProcess();
    }
}
