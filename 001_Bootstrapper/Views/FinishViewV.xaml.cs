/*
 * Code-behind for the finish page, a user control that only loads its markup when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for FinishViewV.xaml
    /// </summary>
    public partial class FinishViewV : UserControl
    {
        public FinishViewV()
        {
            InitializeComponent();
        }
    }
}
