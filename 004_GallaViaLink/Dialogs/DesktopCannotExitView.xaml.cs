using System.Windows.Controls;

namespace CalneVio.Shell.Dialogs
{
    /// <summary>
    /// Interaction logic for DesktopCannotExitView.xaml
    /// </summary>
    public partial class DesktopCannotExitView : UserControl
    {
        public DesktopCannotExitView()
        {
            // Loads the layout declared in DesktopCannotExitView.xaml; the control has no other
            // logic.
            InitializeComponent();
        }
    }
}
