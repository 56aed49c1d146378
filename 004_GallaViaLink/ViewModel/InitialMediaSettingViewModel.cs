/*
 * A content view model that adds only an internal constructor and two private configuration
 * properties to ApplicationContentViewModel.
 */
using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;

namespace CalneVio.Shell.ViewModel
{
    public class InitialMediaSettingViewModel : ApplicationContentViewModel
    {
        private ConfigurationManager ConfigManager { get; set; }

        private ConfigurationSetting DesktopNameSetting { get; set; }

        internal InitialMediaSettingViewModel()
        {
        }
    }
}
