/*
 * Code-behind for the uninstall view's user control; its content comes from XAML, which the
 * constructor loads through InitializeComponent.
 */
namespace Bootstrapper.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    
    /// <summary>
    /// UninstallViewV
    /// </summary>
    public partial class UninstallViewV : UserControl
    {
        public UninstallViewV()
        {
            InitializeComponent();
        }
    }
}
