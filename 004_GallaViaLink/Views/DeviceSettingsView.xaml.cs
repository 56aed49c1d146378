namespace CalneVio.Shell.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// A device's settings: its name, state and versions, with its log and forget commands.
    /// </summary>
    public partial class DeviceSettingsView : UserControl
    {
        /// <summary>
        /// Builds the XAML-defined content; this class adds no behaviour of its own.
        /// </summary>
        public DeviceSettingsView()
        {
            InitializeComponent();
        }
    }
}
