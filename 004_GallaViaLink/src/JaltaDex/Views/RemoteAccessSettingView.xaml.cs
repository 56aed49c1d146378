using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;

namespace CalneVio.Shell.Views
{
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public class RemoteAccessSettingView : UserControl, System.Windows.Markup.IComponentConnector
	{
		internal Button RefreshDevices;
		private bool _contentLoaded;
		public RemoteAccessSettingView()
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
			var resourceLocater = new System.Uri("/JaltaDex;component/views/remoteaccesssettingview.xaml", System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				RefreshDevices = (Button)target;
				return;
			default:
				_contentLoaded = true;
				return;
			}
		}
	}
}
