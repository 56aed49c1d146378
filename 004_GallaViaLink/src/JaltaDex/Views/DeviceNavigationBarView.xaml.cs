using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using CalneVio.Shell.ViewModel;

namespace CalneVio.Shell.Views
{
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public class DeviceNavigationBarView : UserControl, System.Windows.Markup.IComponentConnector
    {
        internal DeviceNavigationBarView DeviceNavigationBar;
        internal ItemsControl lstTabs;
        private bool _contentLoaded;
        public DeviceNavigationBarView()
        {
            InitializeComponent();
        }

        private void OnTabListSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var dnvm = DataContext as DeviceNavigationViewModel;
            if (dnvm == null)
            {
                return;
            }

            dnvm.DeviceTabListHeight = this.lstTabs.ActualHeight;
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            var resourceLocater = new System.Uri("/JaltaDex;component/views/devicenavigationbarview.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                DeviceNavigationBar = (DeviceNavigationBarView)target;
                return;
            case 2:
                this.lstTabs = (ItemsControl)target;
                this.lstTabs.SizeChanged += new SizeChangedEventHandler(OnTabListSizeChanged);
                return;
            default:
                _contentLoaded = true;
                return;
            }
        }
    }
}
