/*
 * Collects the navigation's current devices that are not in its cropped list, shows them in a
 * modal dialog with OK and Cancel, and leaves the pick in SelectedDevice for the caller.
 */
namespace CalneVio.Shell.ViewModel
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using CalneVio.Common.Dialogs;
    using CalneVio.Common.ViewModel;
    using CalneVio.Shell.Resources;
    using CalneVio.Shell.Views;

    /// <summary>
    /// Lets the user pick one of the devices that do not fit in the navigation bar.
    /// </summary>
    public class SelectOverflowDeviceViewModel : ViewModelBase
    {
        public SelectOverflowDeviceViewModel(DeviceNavigationViewModel navigation)
        {
            // Each current device is checked against CroppedDevicesList, so a device listed in
            // both collections is left out.
            Devices = new ObservableCollection<DeviceViewContentController>(
                navigation.CurrentDevicesList.Where(device => !navigation.CroppedDevicesList.Contains(device)));
        }

        public ObservableCollection<DeviceViewContentController> Devices { get; private set; }

        public DeviceViewContentController SelectedDevice { get; set; }

        public bool ShowDialog()
        {
            var view = new SelectOverflowDeviceView { DataContext = this };
            object result = MessageDialogBox.ShowContent(Language.ProductName, null, view, MessageBoxImage.None,
                new[] { new DialogButton(Language.Ok, MessageBoxResult.OK, false, true, "OK"), new DialogButton(Language.Cancel, MessageBoxResult.Cancel, true, false, "Cancel") },
                360, null);
            // True only when the dialog returned OK and a device was picked; Cancel, any other
            // result, or OK with nothing selected gives false.
            return result is MessageBoxResult && (MessageBoxResult)result == MessageBoxResult.OK && SelectedDevice != null;
        }
    }
}
