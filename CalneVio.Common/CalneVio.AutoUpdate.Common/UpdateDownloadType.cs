namespace CalneVio.AutoUpdate.Common
{
    /// <summary>
    /// What was being downloaded when an error occurred.
    /// </summary>
    public enum UpdateDownloadType
    {
        None,
        Xml,
        GetFileSize,
        UpdateFile
    }
}
