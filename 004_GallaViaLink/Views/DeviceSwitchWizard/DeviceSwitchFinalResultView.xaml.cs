/*
 * Code-behind for a device switch wizard user control that only calls InitializeComponent and adds
 * no behaviour.
 */
using System.Windows.Controls;

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for DeviceSwitchFinalResultView.xaml
    /// </summary>
    public partial class DeviceSwitchFinalResultView : UserControl
    {
        public DeviceSwitchFinalResultView()
        {
            InitializeComponent();
        }
    }
}
