namespace CalneVio.Shell.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// The desktop's settings: general options and the about page.
    /// </summary>
    public partial class DesktopSettingsView : UserControl
    {
        /// <summary>
        /// Builds the XAML-defined content; this class adds no behaviour of its own.
        /// </summary>
        public DesktopSettingsView()
        {
            InitializeComponent();
        }
    }
}
