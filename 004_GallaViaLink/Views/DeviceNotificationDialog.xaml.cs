/*
 * Code-behind for a notification control whose action buttons run the callback of the
 * NotificationMessage each button is bound to.
 */
using System.Windows;
using System.Windows.Controls;
using Torrora.Common.Utilities.Notification;
using CalneVio.Common;
using CalneVio.Shell.ViewModel;

namespace CalneVio.Shell.Views
{
    /// <summary>
    /// Interaction logic for DeviceNotificationDialog.xaml
    /// </summary>
    public partial class DeviceNotificationDialog : UserControl
    {
        public DeviceNotificationDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the message from the clicked element's own DataContext, not the control's; a
        /// sender that is not a FrameworkElement, another DataContext type or a null action all
        /// return silently.
        /// </summary>
        private void OnClickActionButton(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;

            if (element == null)
            {
                return;
            }

            NotificationMessage deviceNotification = element.DataContext as NotificationMessage;

            if (deviceNotification == null)
            {
                return;
            }

            if (deviceNotification.ActionButtonAction == null)
            {
                return;
            }

            deviceNotification.ActionButtonAction();
        }
    }
}
