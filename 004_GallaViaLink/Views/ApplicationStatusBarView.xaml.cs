namespace CalneVio.Shell.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// The main window's status bar: a phone's work in progress and the notifications button.
    /// </summary>
    public partial class ApplicationStatusBarView : UserControl
    {
        /// <summary>
        /// Builds the XAML-defined content; this class adds no behaviour of its own.
        /// </summary>
        public ApplicationStatusBarView()
        {
            InitializeComponent();
        }
    }
}
