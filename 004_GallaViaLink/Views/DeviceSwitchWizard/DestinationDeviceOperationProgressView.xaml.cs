/*
 * Code-behind for a user control in the device switch wizard that only loads its XAML content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for DestinationDeviceOperationProgressView.xaml
    /// </summary>
    public partial class DestinationDeviceOperationProgressView : UserControl
    {
        public DestinationDeviceOperationProgressView()
        {
            InitializeComponent();
        }
    }
}
