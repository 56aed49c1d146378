/*
 * Bindable state for the hidden window's tray icon: the icon, tooltip, menu items, visibility and
 * double-click command. Its controller writes these values from TrayIconService.
 */
namespace CalneVioHelper.ViewModel
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Input;

    using Unity;

    using CalneVio.Services.WindowState;
    using CalneVioHelper.Common;
    using CalneVioHelper.Controllers;

    /// <summary>
    /// ViewModel for <see cref="DesktopHelperHiddenWindow"/>.
    /// </summary>
    public class DesktopHelperHiddenWindowViewModel : WindowsFormHostViewModel
    {
        #region fields

        private DesktopHelperHiddenWindowController _controller;
        private bool _isTrayIconVisible;
        private string _trayIcon;
        private string _trayToolTip;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DesktopHelperHiddenWindowViewModel"/> class.
        /// </summary>
        /// <param name="unityContainer">The unity container.</param>
        public DesktopHelperHiddenWindowViewModel(IUnityContainer unityContainer)
        {
            // The collection must exist before the controller is built, because the controller's
            // constructor immediately clears and refills it.
            TrayMenuItems = new ObservableCollection<TrayMenuItem>();
            _controller = new DesktopHelperHiddenWindowController(this, unityContainer);
        }

        public string TrayIcon
        {
            get { return _trayIcon; }
            set
            {
                _trayIcon = value;
                OnPropertyChanged("TrayIcon");
            }
        }

        public string TrayToolTip
        {
            get { return _trayToolTip; }
            set
            {
                _trayToolTip = value;
                OnPropertyChanged("TrayToolTip");
            }
        }

        public bool IsTrayIconVisible
        {
            get { return _isTrayIconVisible; }
            set { 
                _isTrayIconVisible = value;
                // Raises the change for TrayIconVisibility, the property bindings read, which is
                // computed from this field.
                OnPropertyChanged("TrayIconVisibility");
            }
        }

        public Visibility TrayIconVisibility
        {
            get
            {
                if (!_isTrayIconVisible)
                {
                    // False maps to Hidden rather than Collapsed.
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets or sets the double click command.
        /// </summary>
        /// <value>The double click command.</value>
        public ICommand DoubleClickCommand { get; set; }
        /// <summary>
        /// Filled by the controller with the tray service's items in sorted order.
        /// </summary>
        public ObservableCollection<TrayMenuItem> TrayMenuItems { get; set; }

    }
}
