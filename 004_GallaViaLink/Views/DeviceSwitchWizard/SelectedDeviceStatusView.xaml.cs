/*
 * Code-behind for a device switch wizard user control that only initializes its XAML-defined
 * content.
 */
using System.Windows.Controls;

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for SelectedDeviceStatusView.xaml
    /// </summary>
    public partial class SelectedDeviceStatusView : UserControl
    {
        public SelectedDeviceStatusView()
        {
            InitializeComponent();
        }
    }
}
