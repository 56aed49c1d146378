/*
 * Code-behind for the side content view; its constructor only loads the XAML layout.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;

namespace CalneVio.Shell.Views
{
    public partial class SideContentView : UserControl
    {
        public SideContentView()
        {
            InitializeComponent();
        }
    }
}
