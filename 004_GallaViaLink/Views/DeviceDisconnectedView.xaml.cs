/*
 * Code-behind for a user control whose constructor only loads the XAML-defined content; there is
 * no further logic here.
 */
#region Using Directives

using System.Windows.Controls;

#endregion

namespace CalneVio.Shell.Views
{
    /// <summary>
    /// Interaction logic for DeviceDisconnectedView.xaml
    /// </summary>
    public partial class DeviceDisconnectedView : UserControl
    {
        #region Constructors

        public DeviceDisconnectedView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
