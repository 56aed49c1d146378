using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// A balloon above the tray that shows the given content.
    /// </summary>
    public partial class MessageBalloonPopupView : UserControl
    {
        public MessageBalloonPopupView(object content)
        {
            InitializeComponent();
            BalloonContent.Content = content;
        }
    }
}
