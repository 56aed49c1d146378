using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;

namespace CalneVio.Shell.Views
{
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public class RemoteFileAccessView : UserControl, System.Windows.Markup.IComponentConnector
	{
		internal TextBlock RASTitle;
		internal TextBlock RASDescription;
		internal ContentPresenter RemoteAccessSettings;
		private bool _contentLoaded;
		public RemoteFileAccessView()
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
			var resourceLocater = new System.Uri("/JaltaDex;component/views/desktopremotefileaccessview.xaml", System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				RASTitle = (TextBlock)target;
				return;
			case 2:
				RASDescription = (TextBlock)target;
				return;
			case 3:
				RemoteAccessSettings = (ContentPresenter)target;
				return;
			default:
				_contentLoaded = true;
				return;
			}
		}
	}
}
