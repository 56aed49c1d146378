using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Unity;
using CalneVio.Common;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.PolicyManager;
using CalneVio.Shell.Resources;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// The Device Manager View Model that sits behind the Registration Wizard
    /// </summary>
    internal class GalraTroPeerDeviceListViewModel : CalneVio.Common.ViewModel.ViewModelBase
    {
        // this property is used in the XAML string, but it's "useless" from this code's perspective.
        private string m_desktopName = null;
        /// <summary>
        /// DesktopName is re-read on every get and created as an empty setting if absent, so an
        /// unset name is formatted in as empty text.
        /// </summary>
        public string HaveDevicesMessage
        {
            get
            {
                ConfigurationSection applicationOptions = this.m_configManager.LoadOrCreateConfigurationSection(m_configManager.UserConfiguration, "ApplicationOptions");
                ConfigurationSetting setting = this.m_configManager.LoadOrCreateConfigurationSetting(applicationOptions, "DesktopName", string.Empty);
                this.m_desktopName = setting.GetValue<string>();
                return string.Format(CalneVio.Shell.Resources.Language.RemoteAccessConfig_FirstLaunch_Description_HaveDevices, this.m_desktopName);
            }
        }

        #region Fields/Properties

        private ConfigurationManager m_configManager = null;
        private ScopedShutdownBlocker m_shutdownBlocker;

        #endregion // Fields/Properties

        #region Initialization

        /// <summary>
        /// Instantiates a GalraTroPeerDeviceListViewModel
        /// </summary>
        public GalraTroPeerDeviceListViewModel()
        {
            m_configManager = DesktopApplication.Resolver.Resolve<ConfigurationService>().ConfigurationManager;
            RemoteAccessSettings = new RemoteAccessSettingViewModel() { ShowDescriptiveText = false };
            // Only State changes matter here. IsLoading and ShowHaveDevicesMessage are derived
            // from State and are re-announced with it.
            RemoteAccessSettings.PropertyChanged += (sender, e) => {
                if (e.PropertyName == "State")
                {
                    this.OnPropertyChanged("IsLoading");
                    this.OnPropertyChanged("ShowHaveDevicesMessage");

                    // before shutting down, check (a) how many things in the system are shutdown blockers, which (b) this view model is responsible for:
                    if (m_shutdownBlocker == null && this.RemoteAccessSettings.State == RemoteAccessSettingViewModel.StateType.LoadingDevices)
                    {
                        m_shutdownBlocker = new ScopedShutdownBlocker(CalneVio.Shell.Resources.Language.DesktopCannotShutdownReasonBbid);
                    }
                    else if(this.RemoteAccessSettings.State != RemoteAccessSettingViewModel.StateType.LoadingDevices)
                    {
                        this.EnsureShutdownBlockersGone();
                    }
                }
            };
        }

        /// <summary>
        /// called when we've moved on to the next page, and no longer think it's a good idea to shutdown within
        /// </summary>
        public void EnsureShutdownBlockersGone()
        {
            // The field is cleared after disposal, so repeated calls do nothing and a later
            // LoadingDevices can create a new blocker.
            if (m_shutdownBlocker != null)
            {
                m_shutdownBlocker.Dispose();
                m_shutdownBlocker = null;
            }
        }
        #endregion // Initialization
        /// <summary>
        /// true if this model is loading, meaning it's probably also in a state that blocks navigation
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return this.RemoteAccessSettings.State == RemoteAccessSettingViewModel.StateType.LoadingDevices;
            }
        }

        /// <summary>
        /// true if we what to show the "you already have devices that you might look at" message
        /// </summary>
        public bool ShowHaveDevicesMessage
        {
            get
            {
                RemoteAccessSettingViewModel ravm = this.RemoteAccessSettings;
                // True only when one or more devices have loaded.
                return ravm.State == RemoteAccessSettingViewModel.StateType.SingleDeviceLoaded ||
                       ravm.State == RemoteAccessSettingViewModel.StateType.MultipleDevicesLoaded;
            }
        }

        #region Exposed Properties

        /// <summary>
        /// Exposes the device remote access settings view model
        /// </summary>
        public RemoteAccessSettingViewModel RemoteAccessSettings { get; private set; }

        #endregion // Exposed Properties
    }
}
