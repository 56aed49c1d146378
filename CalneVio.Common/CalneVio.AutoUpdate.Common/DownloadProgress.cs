namespace CalneVio.AutoUpdate.Common
{
    /// <summary>
    /// The progress of an update download.
    /// </summary>
    public struct DownloadProgress
    {
        public long BytesDownloaded { get; set; }
        public long BytesTotal { get; set; }
        public int Percentage { get; set; }
        public long SecondsRemaining { get; set; }
    }
}
