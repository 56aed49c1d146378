/*
 * Wraps one content view model in a fresh layout and hands out that same layout as both
 * LayoutContent and View. The splat flag is the only state that raises notifications: a real
 * change raises the property notification first and then ShowSplatChanged.
 */
namespace CalneVio.Shell.ViewModel
{
    using System;
    using System.Windows.Media;
    using CalneVio.Common.ViewModel;

    /// <summary>
    /// An operation tab that lays out one content view model.
    /// </summary>
    public class DefaultDeviceOperationTab : ViewModelBase, IDeviceOperationTab
    {
        private bool _showSplat;

        public DefaultDeviceOperationTab(ApplicationContentViewModel content)
        {
            LayoutContent = new ApplicationLayoutViewModel();
            LayoutContent.SetApplicationContent(content);
        }

        public string Id { get; set; }

        public string Header { get; set; }

        public string AutomationID { get; set; }

        public ImageSource IconImageSource { get; set; }

        public int OrderIndex { get; set; }

        public ApplicationLayoutViewModel LayoutContent { get; private set; }

        public ApplicationWireframeContentViewModel View
        {
            get { return LayoutContent; }
        }

        public EventHandler<DeviceOperationTabActivationArgs> OnActivated { get; set; }

        public bool ShowSplat
        {
            get { return _showSplat; }
            set
            {
                // Assigning the value it already has returns here, so neither the binding
                // notification nor ShowSplatChanged fires for a repeated assignment.
                if (_showSplat == value)
                {
                    return;
                }

                _showSplat = value;
                OnPropertyChanged("ShowSplat");
                ShowSplatChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ShowSplatChanged;
    }
}
