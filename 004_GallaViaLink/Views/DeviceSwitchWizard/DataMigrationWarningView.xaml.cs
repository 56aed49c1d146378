/*
 * Code-behind for a wizard user control; the constructor only loads the XAML-defined content and
 * there is no other logic.
 */
#region Using Directives

using System.Windows.Controls;

#endregion

namespace CalneVio.Shell.Views.DeviceSwitchWizard
{
    /// <summary>
    /// Interaction logic for DataMigrationWarningView.xaml
    /// </summary>
    public partial class DataMigrationWarningView : UserControl
    {
        #region Constructors

        public DataMigrationWarningView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
