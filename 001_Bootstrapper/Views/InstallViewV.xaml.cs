using System.Windows.Controls;

namespace Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for InstallViewV.xaml
    /// </summary>
    public partial class InstallViewV : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the markup; this class holds no other logic.
        /// </summary>
        public InstallViewV()
        {
            InitializeComponent();
        }
    }
}
