using System.Windows.Controls;

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for NewDeviceLanderView.xaml
    /// </summary>
    public partial class NewDeviceLanderView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewDeviceLanderView"/> class.
        /// </summary>
        public NewDeviceLanderView()
        {
            // Loads the XAML-defined content; named elements are unavailable before this call.
            InitializeComponent();
        }
    }
}
