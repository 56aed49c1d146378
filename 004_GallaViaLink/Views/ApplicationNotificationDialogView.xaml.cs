namespace CalneVio.Shell.Views
{
    using System.Windows;

    /// <summary>
    /// Lists the application's notifications.
    /// </summary>
    public partial class ApplicationNotificationDialogView : Window
    {
        /// <summary>
        /// Builds the XAML-defined content; this class adds no behaviour of its own.
        /// </summary>
        public ApplicationNotificationDialogView()
        {
            InitializeComponent();
        }
    }
}
