namespace CalneVio.AutoUpdate.Common
{
    /// <summary>
    /// Run when the other side of the update hand-off writes its file.
    /// </summary>
    public delegate void FileWatcherAction();
}
