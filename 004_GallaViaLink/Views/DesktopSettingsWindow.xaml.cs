/*
 * Code-behind for the settings window; when the window starts closing, it runs the close command
 * of its DesktopSettingsScreenWindowViewModel data context.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CalneVio.Common.Resources;
using CalneVio.Shell.ViewModel;

namespace CalneVio.Shell.Views
{
    /// <summary>
    /// Class that implements the desktop settings window.
    /// </summary>
    public partial class DesktopSettingsWindow : Window
    {
        #region Constructors

        public DesktopSettingsWindow()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// Any other DataContext type is ignored, and e.Cancel is never set here, so closing always
        /// goes ahead.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            DesktopSettingsScreenWindowViewModel vm = DataContext as DesktopSettingsScreenWindowViewModel;
            if (vm != null)
            {
                vm.CloseWindowCommand.Execute(null);     
            }
        }

        #endregion Event Handlers 
    }
}
