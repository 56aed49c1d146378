/*
 * Code-behind for a device switch wizard user control whose constructor only runs
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for DeviceItemsControl.xaml
    /// </summary>
    public partial class DeviceItemsControl : UserControl
    {
        public DeviceItemsControl()
        {
            InitializeComponent();
        }
    }
}
