/*
 * Code-behind for a WPF window that only loads its markup.
 */
using System.Windows;

namespace CalneVio.AutoUpdate.View
{
    public partial class NoUpdatesAvailableView : Window
    {
        public NoUpdatesAvailableView()
        {
            InitializeComponent();
        }
    }
}
