using System.Threading;
using CalneVio.Common.ViewModel;
using CalneVio.Shell.Model;
using CalneVio.Shell.ViewModel;
using Xunit;

namespace CalneVio.Shell.Tests
{
    public class DeviceJobTests
    {
        [Fact]
        public void DeviceAndDesktopNamesAreValidatedAndCorrected()
        {
            Assert.Equal("My-Phone", DisplayNameValidation.CorrectDisplayName(DisplayNameValidationType.Device, "My Phone!", "Phone"));
            Assert.Null(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, "My-Phone", false));
            Assert.NotNull(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, "-Phone", false));
            Assert.Null(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, "-Phone", true));
            Assert.NotNull(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, "Phone-number-sixteen", false));
            Assert.Equal("Phone", DisplayNameValidation.CorrectDisplayName(DisplayNameValidationType.Device, "%%%", "Phone"));

            Assert.NotNull(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Desktop, "Work/PC", false));
            Assert.Equal("WorkPC", DisplayNameValidation.CorrectDisplayName(DisplayNameValidationType.Desktop, "Work/PC", "PC"));
            Assert.NotNull(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Desktop, "", false));
        }

        [Fact]
        public void ANameThatCorrectsToAReservedOneFallsBack()
        {
            string corrected = DisplayNameValidation.CorrectDisplayName(DisplayNameValidationType.Device, "con.", "Phone");

            Assert.Equal("Phone", corrected);
            Assert.Null(DisplayNameValidation.ValidateDisplayName(DisplayNameValidationType.Device, corrected, false));
        }

        [Fact]
        public void CancellingTheLogProgressStopsTheDownload()
        {
            var progress = new ProgressViewModel();
            var handler = new DeviceDownloadLogsEventHandler(progress, CancellationToken.None);
            Assert.True(handler.DeviceLogsProgress(null));

            progress.CancelCommand.Execute(null);

            Assert.True(handler.IsCancelled);
            Assert.False(handler.DeviceLogsProgress(null));
        }
    }
}
