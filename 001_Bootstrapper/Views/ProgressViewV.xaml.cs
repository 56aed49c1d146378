using System.Windows.Controls;

namespace Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for ProgressViewV.xaml
    /// </summary>
    public partial class ProgressViewV : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the markup; this class holds no other logic.
        /// </summary>
        public ProgressViewV()
        {
            InitializeComponent();
        }
    }
}
