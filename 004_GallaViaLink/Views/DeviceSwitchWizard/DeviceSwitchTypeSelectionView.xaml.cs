/*
 * Code-behind for a wizard user control whose constructor only loads its XAML-defined content; the
 * class adds no other behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for DeviceSwitchTypeSelectionView.xaml
    /// </summary>
    public partial class DeviceSwitchTypeSelectionView : UserControl
    {
        #region Constructors

        public DeviceSwitchTypeSelectionView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
