using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CalneVio.Common.Constants;
using CalneVio.Services.Native;
using Torrora.Common.Filesystem;

namespace CalneVio.AutoUpdate.Common
{
    /// <summary>
    /// Downloads the files of a handed-over update into the folder the updater uses, one after the other.
    /// </summary>
    public class UpdateDownload
    {
        private readonly UpdateDwonloadInfo _info;
        private readonly WebClient _webClient = new WebClient();
        /// <summary>
        /// Index into FileInfoList of the file now downloading; DownloadUpdate resets it to 0.
        /// </summary>
        private int _currentFile;

        public event DownloadProgressDelegate DownloadProgressChanged;
        public event DownloadCompleteDelegate DownloadComplete;

        public UpdateDownload(UpdateDwonloadInfo info)
        {
            _info = info;
            _webClient.DownloadProgressChanged += OnDownloadProgressChanged;
            _webClient.DownloadFileCompleted += OnDownloadFileCompleted;
        }

        /// <summary>
        /// The folder of the update's files, as the updater builds it.
        /// </summary>
        public static string UpdateFolderPath(UpdateDwonloadInfo info)
        {
            // Ends with a backslash so a file's LocalName can be appended directly.
            return ConstantFolders.ApplicationData.Combine<IFolderPath>("Updates", info.GUID).OriginalPath + "\\";
        }

        /// <summary>
        /// True when the file carries an Authenticode signature that matches its contents and whose certificate chain is valid.
        /// </summary>
        public static bool VerifyFileSignature(string path)
        {
            try
            {
                using (X509Chain chain = new X509Chain())
                {
                    // CreateFromSignedFile throws CryptographicException for an unsigned file,
                    // giving false; the second check runs only when the chain builds.
                    return chain.Build(new X509Certificate2(X509Certificate.CreateFromSignedFile(path))) && FileVerification.HasValidSignature(path);
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        public void DownloadUpdate()
        {
            _currentFile = 0;
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(UpdateFolderPath(_info));
            DownloadNextFile();
        }

        public void CancelDownload()
        {
            // The cancellation arrives in OnDownloadFileCompleted as Cancelled and is reported as
            // an error.
            _webClient.CancelAsync();
        }

        private void DownloadNextFile()
        {
            // FileInfoList must hold at least one file.
            UpdateFileInfo file = _info.FileInfoList[_currentFile];
            try
            {
                _webClient.DownloadFileAsync(new Uri(file.RemotePath), UpdateFolderPath(_info) + file.LocalName);
            }
            catch (Exception)
            {
                // A failure to start is reported the same way as a failed download.
                RaiseDownloadComplete(true);
            }
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            int files = _info.FileInfoList.Count;
            DownloadProgress progress = new DownloadProgress
            {
                BytesDownloaded = e.BytesReceived,
                BytesTotal = e.TotalBytesToReceive,
                Percentage = (_currentFile * 100 + e.ProgressPercentage) / files
            };
            if (DownloadProgressChanged != null)
            {
                DownloadProgressChanged(progress);
            }
        }

        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Any cancelled or failed file ends the whole update; the remaining files are not
            // tried.
            if (e.Cancelled || e.Error != null)
            {
                RaiseDownloadComplete(true);
            }
            else if (++_currentFile < _info.FileInfoList.Count)
            {
                DownloadNextFile();
            }
            else
            {
                RaiseDownloadComplete(false);
            }
        }

        private void RaiseDownloadComplete(bool errorOccurred)
        {
            if (DownloadComplete != null)
            {
                DownloadComplete(new DownloadCompleteArgs(errorOccurred));
            }
        }
    }
}
