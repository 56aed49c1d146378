/*
 * Code-behind for a device switch wizard user control; the constructor only loads the XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for PreflightWarningsView.xaml
    /// </summary>
    public partial class PreflightWarningsView : UserControl
    {
        public PreflightWarningsView()
        {
            InitializeComponent();
        }
    }
}
