/*
 * Code-behind for a wizard user control whose constructor only loads the XAML-defined content; all
 * other behaviour lies outside this class.
 */
#region Using Directives

using System.Windows.Controls;

#endregion

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for DeviceOperationOptionView.xaml
    /// </summary>
    public partial class DeviceOperationOptionView : UserControl
    {
        #region Constructors

        public DeviceOperationOptionView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
