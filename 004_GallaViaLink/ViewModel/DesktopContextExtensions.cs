using System.Windows;
using System.Windows.Controls;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Attached property that turns a Button into a toggle for a context menu shown above it and
    /// right-aligned to the button's parent.
    /// </summary>
    public static class DesktopContextExtensions
    {
        public static ContextMenu GetDesktopContextMenu(DependencyObject d)
        {
            return (ContextMenu) d.GetValue(DesktopContextMenuProperty);
        }

        public static void SetDesktopContextMenu(DependencyObject d, ContextMenu value)
        {
            d.SetValue(DesktopContextMenuProperty, value);
        }

        /// <summary>
        /// https://blogs.msdn.com/b/llobo/archive/2006/08/01/contextmenu-placementtarget-is-null-when-accessed-through-attached-property.aspx
        /// </summary>
        public static readonly DependencyProperty DesktopContextMenuProperty =
                DependencyProperty.RegisterAttached("DesktopContextMenu", typeof(ContextMenu), typeof(DesktopContextExtensions),
                    new FrameworkPropertyMetadata(null, OnDesktopContextMenuChanged));

        private static void OnDesktopContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var buttonParent = d as Button;
            if (buttonParent == null)
            {
                return;
            }

            // Unhook first so that setting the property again never subscribes the click handler
            // twice; a null or non-menu value leaves the button unhooked.
            buttonParent.Click -= OnButtonClicked;

            var contextMenu = e.NewValue as ContextMenu;
            if (contextMenu == null)
            {
                return;
            }

            buttonParent.Click += OnButtonClicked;
            // The click handler disables the button while the menu is open; closing the menu by
            // any means enables it again here.
            contextMenu.Closed += (sender, e2) =>
            {
                buttonParent.IsEnabled = true;
            };

            // When Opened event fires, the PlacementTarget get's reset to the wrong thing.
            // Handle the Positioning of the menu by hooking into the CustomPopupPlacementCallback.
            // this happens soon after we click and open the context menu
            contextMenu.CustomPopupPlacementCallback += (popupSize, targetSize, offset) =>
            {
                // Places the menu above the target with right edges aligned: target 200 wide,
                // popup 120x80, zero offset and margins gives (80, -80).
                return new[]
                {
                    new System.Windows.Controls.Primitives.CustomPopupPlacement(
                        new Point(offset.X + targetSize.Width - popupSize.Width - contextMenu.Margin.Left,
                                  offset.Y - popupSize.Height - contextMenu.Margin.Top),
                        System.Windows.Controls.Primitives.PopupPrimaryAxis.Horizontal
                    )
                };
            };
        }

        private static void OnButtonClicked(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
            {
                return;
            }

            var contextMenu = GetDesktopContextMenu(button);
            if (contextMenu == null)
            {
                return;
            }

            // Set the placement target and placement mode
            // since the context menu is defined as a resource
            // it doesn't inherit these values automatically
            // They need to be set before we open the menu
            contextMenu.PlacementTarget = button.Parent as UIElement;
            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;

            // Toggle whether the menu is open
            contextMenu.IsOpen = !contextMenu.IsOpen;

            // Disable the button while the context menu is open
            button.IsEnabled = !contextMenu.IsOpen;
        }
    }
}
