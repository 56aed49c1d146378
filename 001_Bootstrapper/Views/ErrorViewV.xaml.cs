using System.Windows.Controls;

namespace Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for ErrorViewV.xaml
    /// </summary>
    public partial class ErrorViewV : UserControl
    {
        public ErrorViewV()
        {
            // Loads the XAML markup; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
