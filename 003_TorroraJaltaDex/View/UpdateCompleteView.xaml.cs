/*
 * Code-behind for a window whose link launches its target address as a separate process when
 * clicked.
 */
using System.Diagnostics;
using System.Windows;

namespace CalneVio.AutoUpdate.View
{
    public partial class UpdateCompleteView : Window
    {
        public UpdateCompleteView()
        {
            InitializeComponent();
        }

        private void HandleRequestNavigate(object sender, RoutedEventArgs e)
        {
            string releaseNotesAddress = releaseNotesLink.NavigateUri.ToString();
            Process.Start(releaseNotesAddress);
            // This stops the routed event from travelling further.
            e.Handled = true;
        }
    }
}
