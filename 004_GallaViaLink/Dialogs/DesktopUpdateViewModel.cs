/*
 * View model for the update dialog, holding the update description and a warning picked from
 * localized resources according to whether the update is already downloaded.
 */
using System.Windows;
using CalneVio.Common.ViewModel;
using CalneVio.Shell.Resources;
using CalneVio.Services.Logging;
using CalneVio.Shell.Services;

namespace CalneVio.Shell.Dialogs
{
    internal class DesktopUpdateViewModel : ViewModelBase
    {
        #region Constructor

        public DesktopUpdateViewModel(bool downloaded, string updateDescription)
        {
            Downloaded = downloaded;
            UpdateDescription = updateDescription;

            // The warning is chosen only here, so later changes to Downloaded cannot alter it.
            WarningText = Downloaded ? Language.DesktopUpdateWarningDownloaded : Language.DesktopUpdateWarningNoDownloaded;
        }

        #endregion
        public bool Downloaded { get; private set; }
        public string UpdateDescription { get; set; }
        public string WarningText { get; set; }
    }
}
