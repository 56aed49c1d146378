/*
 * Wraps a WinForms NotifyIcon in a WPF element so XAML can bind the tray icon, its tooltip, menu
 * and double-click command; each property's callback pushes the new value into the NotifyIcon. The
 * icon shows only while Visibility is Visible and an icon is loaded. The menu is rebuilt on change
 * and each time it opens. Custom balloons are popups at the bottom right of the primary screen's
 * working area, one at a time, and the element disposes itself when its dispatcher shuts down.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using CalneVio.Services.WindowState;
using Forms = System.Windows.Forms;

namespace CalneVio.Common.TrayIcon
{
    /// <summary>
    /// A tray icon (WinForms NotifyIcon) as a WPF element: its icon, tooltip, menu, visibility and
    /// double-click command are bindable, and it shows balloons.
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        /// <summary>
        /// UpdateIcon loads the new resource and then refreshes the icon's visibility.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register("IconSource", typeof(string), typeof(TaskbarIcon),
            new PropertyMetadata(null, (d, e) => ((TaskbarIcon)d).UpdateIcon()));
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register("ToolTipText", typeof(string), typeof(TaskbarIcon),
            new PropertyMetadata(null, (d, e) => ((TaskbarIcon)d)._notifyIcon.Text = Truncate((string)e.NewValue)));
        /// <summary>
        /// Replacing the collection rebuilds the menu; changes inside the same collection show when
        /// the menu next opens.
        /// </summary>
        public static readonly DependencyProperty MenuItemsSourceProperty = DependencyProperty.Register("MenuItemsSource", typeof(IEnumerable), typeof(TaskbarIcon),
            new PropertyMetadata(null, (d, e) => ((TaskbarIcon)d).UpdateMenu()));
        /// <summary>
        /// There is no callback: the command is read when a double-click happens.
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(TaskbarIcon));

        private readonly Forms.NotifyIcon _notifyIcon = new Forms.NotifyIcon();
        private Popup _balloon;
        private DispatcherTimer _balloonTimer;

        public TaskbarIcon()
        {
            _notifyIcon.DoubleClick += (s, e) =>
            {
                // The command is read at click time, so a rebound command takes effect. It runs
                // with a null parameter, and only when CanExecute allows.
                ICommand command = DoubleClickCommand;
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            };
            _notifyIcon.ContextMenuStrip = new Forms.ContextMenuStrip();
            _notifyIcon.ContextMenuStrip.Opening += (s, e) => UpdateMenu();
            // Hides and releases the tray icon when the element's dispatcher begins shutting down.
            Dispatcher.ShutdownStarted += (s, e) => Dispose();
        }

        public string IconSource
        {
            get { return (string)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        /// <summary>The menu: TrayMenuItem items, each a header and a command.</summary>
        public IEnumerable MenuItemsSource
        {
            get { return (IEnumerable)GetValue(MenuItemsSourceProperty); }
            set { SetValue(MenuItemsSourceProperty, value); }
        }

        public ICommand DoubleClickCommand
        {
            get { return (ICommand)GetValue(DoubleClickCommandProperty); }
            set { SetValue(DoubleClickCommandProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Visibility has no callback of its own here. Hidden and Collapsed both hide the tray
            // icon.
            if (e.Property == VisibilityProperty)
            {
                _notifyIcon.Visible = Visibility == Visibility.Visible && _notifyIcon.Icon != null;
            }
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon icon)
        {
            // The cast relies on BalloonIcon's None, Info, Warning and Error matching
            // ToolTipIcon's values in order. The timeout is 5000 ms.
            _notifyIcon.ShowBalloonTip(5000, title, message, (Forms.ToolTipIcon)icon);
        }

        /// <summary>
        /// Shows the element as a balloon above the tray for the given time (milliseconds), or until clicked when none is given.
        /// </summary>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            // Closing first stops the old timer, so its tick can't close the new balloon early.
            CloseBalloon();
            Rectangle area = Forms.Screen.PrimaryScreen.WorkingArea;
            _balloon = new Popup { Child = balloon, PopupAnimation = animation, AllowsTransparency = true, StaysOpen = true, Placement = PlacementMode.AbsolutePoint };
            // The balloon is in no layout tree yet, so measuring it with unlimited space yields
            // its natural DesiredSize. For example, a working area ending at 1920, 1040 and a 300
            // by 100 balloon place it at 1620, 940.
            balloon.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            _balloon.HorizontalOffset = area.Right - balloon.DesiredSize.Width;
            _balloon.VerticalOffset = area.Bottom - balloon.DesiredSize.Height;
            balloon.MouseDown += (s, e) => CloseBalloon();
            _balloon.IsOpen = true;
            if (timeout.HasValue)
            {
                _balloonTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout.Value) };
                _balloonTimer.Tick += (s, e) => CloseBalloon();
                _balloonTimer.Start();
            }
        }

        public void CloseBalloon()
        {
            // Does nothing when no balloon or timer exists.
            if (_balloonTimer != null)
            {
                _balloonTimer.Stop();
                _balloonTimer = null;
            }
            if (_balloon != null)
            {
                _balloon.IsOpen = false;
                _balloon = null;
            }
        }

        public void Dispose()
        {
            CloseBalloon();
            // Hiding before disposing removes the icon from the tray.
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }

        private void UpdateIcon()
        {
            string source = IconSource;
            // The old icon is disposed only after the new one replaces it, so the NotifyIcon never
            // holds a disposed icon. A null or empty source clears the icon.
            Icon previous = _notifyIcon.Icon;
            if (string.IsNullOrEmpty(source))
            {
                _notifyIcon.Icon = null;
            }
            else
            {
                using (var stream = Application.GetResourceStream(new Uri(source, UriKind.RelativeOrAbsolute)).Stream)
                {
                    _notifyIcon.Icon = new Icon(stream);
                }
            }
            if (previous != null)
            {
                previous.Dispose();
            }
            // Recomputed because loading or clearing may change whether there is an icon to show.
            _notifyIcon.Visible = Visibility == Visibility.Visible && _notifyIcon.Icon != null;
        }

        private void UpdateMenu()
        {
            Forms.ContextMenuStrip menu = _notifyIcon.ContextMenuStrip;
            // Clearing first makes each rebuild replace the old items; a null source leaves the
            // menu empty.
            menu.Items.Clear();
            if (MenuItemsSource == null)
            {
                return;
            }
            // Every item must be a TrayMenuItem, or the cast in foreach throws. Each command is
            // captured per item and checked with CanExecute at click time.
            foreach (TrayMenuItem item in MenuItemsSource)
            {
                ICommand command = item.Command;
                menu.Items.Add(item.Header, null, (s, e) =>
                {
                    if (command != null && command.CanExecute(null))
                    {
                        command.Execute(null);
                    }
                });
            }
        }

        private static string Truncate(string text)
        {
            // NotifyIcon takes at most 63 characters.
            return text != null && text.Length > 63 ? text.Substring(0, 63) : text;
        }
    }
}
