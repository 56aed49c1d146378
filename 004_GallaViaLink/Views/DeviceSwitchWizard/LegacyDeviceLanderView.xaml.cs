/*
 * Code-behind for a wizard user control; its constructor only loads the XAML-defined content and
 * the class holds no other logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for LegacyDeviceLanderView.xaml
    /// </summary>
    public partial class LegacyDeviceLanderView : UserControl
    {
        #region Constructors

        public LegacyDeviceLanderView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
