/*
 * Code-behind for a device switch wizard user control whose only work is calling
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for SimCardWarningView.xaml
    /// </summary>
    public partial class SimCardWarningView : UserControl
    {
        public SimCardWarningView()
        {
            InitializeComponent();
        }
    }
}
