/*
 * Code-behind for a wizard user control; the constructor only loads the XAML-defined content, and
 * no other logic is defined here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CalneVio.Shell.ViewModel;

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for DeviceSelectionView.xaml
    /// </summary>
    public partial class DeviceSelectionView : UserControl
    {
        public DeviceSelectionView()
        {
            InitializeComponent();
        }
    }
}
