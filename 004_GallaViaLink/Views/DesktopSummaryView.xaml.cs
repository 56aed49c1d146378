/*
 * Code-behind for a user control whose constructor only calls InitializeComponent to build its
 * XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalneVio.Shell.Views
{
    /// <summary>
    /// Interaction logic for DesktopSummaryView.xaml 
    /// </summary>
    public partial class DesktopSummaryView : UserControl
    {
        public DesktopSummaryView()
        {
            InitializeComponent();
        }
    }
}
