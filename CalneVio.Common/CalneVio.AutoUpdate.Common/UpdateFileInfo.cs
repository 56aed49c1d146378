namespace CalneVio.AutoUpdate.Common
{
    /// <summary>
    /// One file of an update, as handed to the desktop program.
    /// </summary>
    public class UpdateFileInfo
    {
        public string Folder { get; set; }
        public string LocalName { get; set; }
        public string RemotePath { get; set; }
    }
}
