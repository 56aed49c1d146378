using System.Windows;
using System.Windows.Controls;

namespace CalneVio.Shell.Views.ComponentUpgradeWizard
{
    /// <summary>
    /// Interaction logic for ComponentUpgradeOperationView.xaml
    /// </summary>
    public partial class ComponentUpgradeOperationView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Class constructor which initializes the component.
        /// </summary>
        public ComponentUpgradeOperationView()
        {
            // Loads the XAML for this view; named elements declared in the markup are null until
            // this call returns.
            this.InitializeComponent();
        }

        #endregion
    }
}
