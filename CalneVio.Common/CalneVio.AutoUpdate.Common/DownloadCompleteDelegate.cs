/*
 * Declares the callback type that is raised when an update download completes.
 */
namespace CalneVio.AutoUpdate.Common
{
    public delegate void DownloadCompleteDelegate(DownloadCompleteArgs args);
}
