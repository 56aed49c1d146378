/*
 * Builds the XAML content first, then binds it to the password prompt view model supplied by the
 * caller.
 */
namespace CalneVio.Shell.Views
{
    using System.Windows.Controls;
    using CalneVio.Shell.Dialogs;

    /// <summary>
    /// Asks for a device's password.
    /// </summary>
    public partial class PasswordPromptView : UserControl
    {
        public PasswordPromptView(PasswordPromptViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
