namespace CalneVio.AutoUpdate.Common
{
    /// <summary>
    /// Raised when all the files of an update are downloaded, or the download stopped.
    /// </summary>
    public struct DownloadCompleteArgs
    {
        /// <summary>
        /// True when the download failed or was cancelled.
        /// </summary>
        public bool ErrorOccurred;

        /// <summary>
        /// UpdateDownload passes true for a failed start or a cancelled or failed file, and false
        /// only after every file.
        /// </summary>
        public DownloadCompleteArgs(bool errorOccurred)
        {
            ErrorOccurred = errorOccurred;
        }
    }
}
