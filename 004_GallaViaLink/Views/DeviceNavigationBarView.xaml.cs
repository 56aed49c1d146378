/*
 * Code-behind for the device navigation bar; it passes the tab list's rendered height to its
 * navigation view model each time that list is resized.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using CalneVio.Shell.ViewModel;

namespace CalneVio.Shell.Views
{
    public partial class DeviceNavigationBarView : UserControl
    {
        public DeviceNavigationBarView()
        {
            InitializeComponent();
        }

        private void OnTabListSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var dnvm = DataContext as DeviceNavigationViewModel;
            // With no DataContext, or one of another type, the height is simply not reported.
            if (dnvm == null)
            {
                return;
            }

            // ActualHeight is the laid-out height, not the requested one.
            dnvm.DeviceTabListHeight = this.lstTabs.ActualHeight;
        }
    }
}
