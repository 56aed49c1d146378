/*
 * Code-behind for a wizard page that only loads its XAML-defined content in the constructor, with
 * no further logic.
 */
using System.Windows.Controls;

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for DeviceInitialSettingView.xaml
    /// </summary>
    public partial class DeviceInitialSettingView : UserControl
    {
        #region Constructors

        public DeviceInitialSettingView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
