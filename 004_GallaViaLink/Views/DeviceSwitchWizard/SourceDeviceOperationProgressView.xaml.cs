/*
 * Code-behind for a device switch wizard user control that only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for SourceDeviceOperationProgressView.xaml
    /// </summary>
    public partial class SourceDeviceOperationProgressView : UserControl
    {
        public SourceDeviceOperationProgressView()
        {
            InitializeComponent();
        }
    }
}
