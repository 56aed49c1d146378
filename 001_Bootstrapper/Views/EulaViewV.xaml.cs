/*
 * Code-behind for a user control whose layout and bindings live entirely in its XAML; the
 * constructor only loads that markup.
 */
namespace Bootstrapper.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    
    /// <summary>
    /// EulaViewV
    /// </summary>
    public partial class EulaViewV : UserControl
    {
        public EulaViewV()
        {
            InitializeComponent();
        }
    }
}
