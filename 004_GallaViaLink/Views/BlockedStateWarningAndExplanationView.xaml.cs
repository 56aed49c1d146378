/*
 * Code-behind for a user control that only loads its XAML-defined content through
 * InitializeComponent and adds no logic.
 */
using System.Windows.Controls;

namespace CalneVio.Shell.Views
{
    /// <summary>
    /// Interaction logic for BlockedStateWarningAndExplanationView.xaml
    /// </summary>
    public partial class BlockedStateWarningAndExplanationView : UserControl
    {
        public BlockedStateWarningAndExplanationView()
        {
            InitializeComponent();
        }
    }
}
