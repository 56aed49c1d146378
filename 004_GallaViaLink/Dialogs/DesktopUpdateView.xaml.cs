using System.Windows.Controls;

namespace CalneVio.Shell.Dialogs
{
    /// <summary>
    /// Interaction logic for DesktopUpdateView.xaml
    /// </summary>
    public partial class DesktopUpdateView : UserControl
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public DesktopUpdateView()
        {
            // Builds the visual tree declared in DesktopUpdateView.xaml when the view is created.
            InitializeComponent();
        }
    }
}
