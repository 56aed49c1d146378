/*
 * Creates the modal settings window owned by the main window, binds it to this object and places
 * the settings view inside it. The view opens on the About section when jumpToUpdate is true and
 * on General otherwise. RunModal blocks until the window closes and returns true only when the
 * dialog result is true.
 */
using System.Windows.Input;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Shell.Views;

namespace CalneVio.Shell.ViewModel
{
    public class DesktopSettingsScreenWindowViewModel : ViewModelBase
    {
        private DesktopSettingsWindow _window;

        public DesktopSettingsView SettingsContentView { get; private set; }
        public DesktopSettingsViewModel SettingsContent { get; private set; }

        public ICommand CloseWindowCommand { get; private set; }

        private void InitializeCommands()
        {
            CloseWindowCommand = new CommandBase(p =>
                {
                    // Setting DialogResult on a window shown with ShowDialog closes it, and true
                    // makes RunModal return true.
                    _window.DialogResult = true; // close
                });
        }


        public DesktopSettingsScreenWindowViewModel(DesktopSettingsViewModel desktopSettings, bool jumpToUpdate)
        {
            SettingsContent = desktopSettings;
            _window = new DesktopSettingsWindow {DataContext = this};
            ViewSource = _window;
            _window.Owner = System.Windows.Application.Current.MainWindow;
            SettingsContentView = new DesktopSettingsView { DataContext = SettingsContent };
            SettingsContent.ViewSource = SettingsContentView;
            SettingsContentView.AboutButton.IsChecked = jumpToUpdate;
            SettingsContentView.GeneralButton.IsChecked = !jumpToUpdate;
            InitializeCommands();
        }

        public bool RunModal()
        {
            var result = _window.ShowDialog();
            if (result == null || result.HasValue == false || result == false)
                return false;
            return true;
        }
    }
}
