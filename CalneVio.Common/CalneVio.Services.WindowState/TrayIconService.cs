/*
 * Holds the tray icon's image, tooltip and menu for a view to mirror, and raises a change event
 * whenever a setter or the menu update replaces a value. The three menu items are built once, in
 * the constructor. UpdateMenuItems swaps which of them are shown according to the desktop window
 * state, and SortedMenuItems hands them out by their Order. The constructor ends by setting the
 * Closed menu, so the menu starts with Open alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CalneVio.Common.Resources;
using Unity;

namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// The tray icon's icon, tooltip and menu, which the helper's window mirrors. The menu follows the
    /// desktop program's window state: Open while it is closed, Show and Close while it runs.
    /// </summary>
    public class TrayIconService
    {
        /// <summary>
        /// A WPF pack URI into the CalneVio.Common assembly's resources; Icon starts with this
        /// value.
        /// </summary>
        public const string DefaultIcon = "pack://application:,,,/CalneVio.Common;component/Resources/TrayIcon.ico";

        private string _icon = DefaultIcon;
        private string _text = Language.TrayToolTip;
        private List<TrayMenuItem> _menuItems = new List<TrayMenuItem>();

        public TrayIconService(IUnityContainer container)
        {
            OpenMenuItem = new TrayMenuItem(Language.TrayOpen, 0);
            ShowMenuItem = new TrayMenuItem(Language.TrayShow, 1);
            CloseMenuItem = new TrayMenuItem(Language.TrayClose, 2);
            UpdateMenuItems(DesktopWindowState.Closed);
        }

        public event EventHandler IconChanged;
        public event EventHandler TextChanged;
        public event EventHandler MenuItemsChanged;

        public TrayMenuItem OpenMenuItem { get; private set; }
        public TrayMenuItem ShowMenuItem { get; private set; }
        public TrayMenuItem CloseMenuItem { get; private set; }
        public ICommand DoubleClickCommand { get; set; }

        public string Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                // The event is raised on every set, including when the new value equals the old
                // one.
                Raise(IconChanged);
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                Raise(TextChanged);
            }
        }

        public IEnumerable<TrayMenuItem> SortedMenuItems
        {
            // A new sorted list is built on each get, so callers cannot change the menu through
            // it.
            get { return _menuItems.OrderBy(item => item.Order).ToList(); }
        }

        /// <summary>
        /// Sets the menu for the desktop program's window state.
        /// </summary>
        public void UpdateMenuItems(DesktopWindowState state)
        {
            // Main shows Close alone; any other state, Minimized included, falls to the default
            // case, which shows Show and Close.
            switch (state)
            {
                case DesktopWindowState.Closed:
                    _menuItems = new List<TrayMenuItem> { OpenMenuItem };
                    break;
                case DesktopWindowState.Main:
                    _menuItems = new List<TrayMenuItem> { CloseMenuItem };
                    break;
                default:
                    _menuItems = new List<TrayMenuItem> { ShowMenuItem, CloseMenuItem };
                    break;
            }
            Raise(MenuItemsChanged);
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
