/*
 * Code-behind for a user control that only loads its XAML-defined content in the constructor and
 * has no other logic.
 */
using System.Windows.Controls;

namespace CalneVio.Shell.Views
{
    /// <summary>
    /// Interaction logic for DesktopOverviewDetailsView.xaml
    /// </summary>
    public partial class DesktopOverviewDetailsView : UserControl
    {
        #region Constructors

        public DesktopOverviewDetailsView()
        {
            InitializeComponent();
        } 

        #endregion
    }
}
