/*
 * Declares the callback type that receives progress reports for an update download.
 */
namespace CalneVio.AutoUpdate.Common
{
    public delegate void DownloadProgressDelegate(DownloadProgress progress);
}
