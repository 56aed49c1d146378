/*
 * Maps a bound IDevice to a Visibility for one-way binding, showing the element unless the device
 * is null or reports a parseable GallaViaAppsVersion below LegacyDeviceSupportVersion.MinVersion.
 */
using System;
using System.Windows;
using System.Windows.Data;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
   public class DataMigrationVisibilityConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         if (value == null) {
            return Visibility.Collapsed;
         }

         var device = (IDevice)value;
         // A blank or whitespace version string skips the check and falls through to Visible.
         if (!string.IsNullOrWhiteSpace(device.GallaViaAppsVersion)) {
            Version deviceBBwVersion;
            try {
               deviceBBwVersion = new Version(device.GallaViaAppsVersion);
            }
            catch (Exception ex) {
               LogService.Logger.Error(@"Failed to parse GallaViaAppsVersion '" + device.GallaViaAppsVersion + "'", ex);
               // An unparseable version is logged and treated as visible rather than hidden.
               return Visibility.Visible;
            }

            Version bbwVersionRequired = new Version(Shell.ViewModel.DeviceSwitchWizard.LegacyDeviceSupportVersion.MinVersion);
            if (deviceBBwVersion < bbwVersionRequired) {
               return Visibility.Collapsed;
            }
         }

         return Visibility.Visible;
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         // Only the device-to-visibility direction is supported.
         throw new NotSupportedException();
      }
   }
}
