using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;

namespace CalneVio.Shell.Views
{
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public class ForgetBbidDeviceView : UserControl, System.Windows.Markup.IComponentConnector
    {
        private bool _contentLoaded;
        public ForgetBbidDeviceView()
        {
            InitializeComponent();
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            var resourceLocater = new System.Uri("/JaltaDex;component/views/forgetbbiddeviceview.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }
    }
}
