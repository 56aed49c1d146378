using System.Windows;

namespace Bootstrapper
{
    /// <summary>
    /// The installer's window; it shows the current view of its MainWindowVM.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Loads the XAML markup; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
