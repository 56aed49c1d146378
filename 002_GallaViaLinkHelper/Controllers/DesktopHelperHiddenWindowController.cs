/*
 * Keeps the hidden window's view model in step with the shared TrayIconService. The controller
 * subscribes to the service's icon, text and menu change events, and each handler copies the
 * matching value into the view model. The view model's tray icon, tooltip, menu list and
 * visibility flag therefore always mirror the service.
 */
namespace CalneVioHelper.Controllers
{
    using System;
    using System.Windows.Threading;

    using Unity;

    using CalneVio.Common;
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.WindowState;
    using CalneVioHelper.ViewModel;

    /// <summary>
    /// Provides control over the display of the <see cref="DesktopHelperHiddenWindow"/>.
    /// </summary>
    public class DesktopHelperHiddenWindowController : ControllerBase
    {
        #region fields

        private readonly TrayIconService _trayIconService;
        private readonly DesktopHelperHiddenWindowViewModel _viewModel;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DesktopHelperHiddenWindowController"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <param name="unityContainer">The unity container.</param>
        public DesktopHelperHiddenWindowController(DesktopHelperHiddenWindowViewModel viewModel, IUnityContainer unityContainer) : base(viewModel)
        {
            // The view model reference is stored before the refresh calls below, which write into
            // it.
            _viewModel = viewModel;
            _trayIconService = unityContainer.Resolve<TrayIconService>();
            _trayIconService.IconChanged += OnIconChanged;
            _trayIconService.MenuItemsChanged += OnMenuItemsChanged;
            _trayIconService.TextChanged += OnTextChanged;
            _viewModel.DoubleClickCommand = _trayIconService.DoubleClickCommand;
            // Initial copies so the view model holds current values before any change event fires.
            RefreshTrayIcon();
            RefreshText();
            RefreshMenuItems();
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            RefreshText();
        }

        void RefreshText()
        {
            _viewModel.TrayToolTip = _trayIconService.Text;
        }

        private void OnMenuItemsChanged(object sender, EventArgs e)
        {
            RefreshMenuItems();
        }


        private void RefreshTrayIcon()
        {
            _viewModel.TrayIcon = _trayIconService.Icon;
        }

        private void OnIconChanged(object sender, EventArgs e)
        {
            RefreshTrayIcon();
        }



        private void RefreshMenuItems()
        {
            // The menu work goes through InvokeHandler at Normal dispatcher priority, because
            // TrayMenuItems is an ObservableCollection that the UI binds to.
            InvokeHandler(() =>
                              {
                                  // Clearing and refilling replaces the whole list in
                                  // SortedMenuItems order, so repeated refreshes never leave stale
                                  // or doubled entries.
                                  _viewModel.TrayMenuItems.Clear();
                                  foreach (var item in _trayIconService.SortedMenuItems)
                                  {
                                      _viewModel.TrayMenuItems.Add(item);
                                  }
                                  // Visibility follows the item count: zero items hides the tray
                                  // icon, one or more shows it.
                                  _viewModel.IsTrayIconVisible = _viewModel.TrayMenuItems.Count > 0;
                              }, DispatcherPriority.Normal);
        }
    }
}
