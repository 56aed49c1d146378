using System.Threading;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Device downlaod log event handler uses to get the downlaoding log progress.
    /// </summary>
    public class DeviceDownloadLogsEventHandler : IDeviceDownloadLogsEventHandler
    {
        private CalneVio.Common.ViewModel.ProgressViewModel _progress;
        private CancellationToken _cancellationToken;
        private bool _cancelled;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDownloadLogsEventHandler"/> class.
        /// </summary>
        /// <param name="progress">The progress view model.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public DeviceDownloadLogsEventHandler(CalneVio.Common.ViewModel.ProgressViewModel progress, CancellationToken cancellationToken)
        {
            _progress = progress;
            _cancellationToken = cancellationToken;
            // The progress view's cancel button only sets a flag here. The download sees it at its
            // next progress callback, not at once.
            _progress.CancelCommand = new CommandBase(p =>
                {
                    _cancelled = true;
                });
        }

        #region <IDeviceDownloadLogsEventHandler interface implementation (actual download code uses these)>

        /// <summary>
        /// Gets the device logs progress.
        /// </summary>
        /// <value>
        /// The device logs progress.
        /// </value>
        public HandleProgressDelegate DeviceLogsProgress
        {
            // Hands out a method group, so every progress report from the download reaches
            // DownloadLogsProgress on this instance.
            get { return DownloadLogsProgress; }
        }
        #endregion

        /// <summary>
        /// Downloads the logs progress.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <returns></returns>
        public bool DownloadLogsProgress(IProgressInformation progress)
        {
            // Returning false asks the download to stop. Either a UI cancel or the token triggers
            // it. Returning true lets it go on.
            if (_cancelled || _cancellationToken.IsCancellationRequested)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is cancelled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is cancelled; otherwise, <c>false</c>.
        /// </value>
        public bool IsCancelled
        {
            // This reflects only the UI cancel command, not the cancellation token.
            get { return _cancelled; }
        }
    }
}
