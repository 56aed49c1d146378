/*
 * Holds the account status view model and a settings command, which looks up the desktop's entry
 * from the main view model and opens its settings in a modal window.
 */
namespace CalneVio.Shell.ViewModel
{
    using System.Windows.Input;
    using Unity;
    using CalneVio.Common;
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.Device;

    /// <summary>
    /// The main window's top bar: the account status and the settings entry.
    /// </summary>
    internal class TopBarViewModel : ViewModelBase
    {
        public TopBarViewModel()
        {
            SettingsCommand = new CommandBase(p =>
            {
                // The entry looked up with a null device is used as the desktop; when it or its
                // DesktopSettings is null, the command does nothing.
                DeviceViewContentController desktop = App.Resolver.Resolve<CaltaNoViewModel>().GetDeviceViewModel(null);
                if (desktop != null && desktop.DesktopSettings != null)
                {
                    new DesktopSettingsScreenWindowViewModel(desktop.DesktopSettings, false).RunModal();
                }
            });
        }

        public GalraTroStatusViewModel GalraTroViewModel { get; set; }

        public ICommand SettingsCommand { get; private set; }
    }
}
