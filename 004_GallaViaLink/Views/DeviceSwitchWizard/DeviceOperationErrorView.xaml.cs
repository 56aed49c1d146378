/*
 * Code-behind for a wizard user control; its constructor only loads the XAML-defined content and
 * adds no other behaviour.
 */
#region Using Directives

using System.Windows.Controls;

#endregion

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for DeviceOperationErrorView.xaml
    /// </summary>
    public partial class DeviceOperationErrorView : UserControl
    {
        #region Constructors

        public DeviceOperationErrorView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
