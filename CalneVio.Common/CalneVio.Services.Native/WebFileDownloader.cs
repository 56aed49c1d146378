/*
 * Turns WebClient's asynchronous file download into a blocking call. DownloadAsFile starts the
 * download and waits on an event that the completion handler sets, then rethrows any error as a
 * WebException. CancelAsync, called from another thread, ends that wait through the same
 * completion path. The progress event hands its handlers straight to the shared client.
 */
using System;
using System.Net;
using Torrora.Common.Filesystem;

namespace CalneVio.Services.Native
{
    /// <summary>Downloads a file; a download in progress can be cancelled from another thread.</summary>
    public class WebFileDownloader
    {
        private readonly WebClient _client = new WebClient();

        public event DownloadProgressChangedEventHandler DownloadProgressChanged
        {
            add { _client.DownloadProgressChanged += value; }
            remove { _client.DownloadProgressChanged -= value; }
        }

        /// <summary>Downloads the URL into the file; throws WebException when it fails or is cancelled.</summary>
        public void DownloadAsFile(string url, IFilePath filePath)
        {
            Exception failure = null;
            using (System.Threading.ManualResetEventSlim done = new System.Threading.ManualResetEventSlim())
            {
                System.ComponentModel.AsyncCompletedEventHandler completed = (s, e) =>
                {
                    // A cancelled download is reported as a WebException with RequestCanceled
                    // status; otherwise e.Error is used, which is null on success.
                    failure = e.Cancelled ? new WebException("The download was cancelled", WebExceptionStatus.RequestCanceled) : e.Error;
                    done.Set();
                };
                _client.DownloadFileCompleted += completed;
                try
                {
                    _client.DownloadFileAsync(new Uri(url), filePath.NativePath);
                    done.Wait();
                }
                finally
                {
                    // The handler is detached so that a later call on the same client does not run
                    // this call's handler.
                    _client.DownloadFileCompleted -= completed;
                }
            }
            if (failure != null)
            {
                // Errors of other types are wrapped, so callers need to catch WebException alone.
                throw failure is WebException ? failure : new WebException(failure.Message, failure);
            }
        }

        public void CancelAsync()
        {
            _client.CancelAsync();
        }
    }
}
