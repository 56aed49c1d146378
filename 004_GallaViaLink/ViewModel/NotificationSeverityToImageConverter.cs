using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Torrora.Common.Utilities.Notification;
using CalneVio.Services.Device;
using CalneVio.Common.Resources;
using System.Windows;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Maps a notification severity to the icon shown beside it. Both images are loaded once per
    /// converter instance and shared by every binding that uses it.
    /// </summary>
    public class NotificationSeverityToImageConverter : IValueConverter
    {
        private readonly BitmapImage _warningImage;
        private readonly BitmapImage _infoImage;

        public NotificationSeverityToImageConverter()
        {
            _warningImage = new BitmapImage(new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/dialog_warning_24x24.png"));
            _infoImage = new BitmapImage(new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/dialog_info_24x24-79.png"));
        }

        #region Implementation of IValueConverter

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or any other type becomes -1, which matches no case below and so yields null.
            var severity = value is NotificationSeverity ? (NotificationSeverity)value : (NotificationSeverity)(-1);

            switch (severity)
            {
                // Critical, Error and Warning all share the warning icon; there is no separate
                // error image.
                case NotificationSeverity.Critical:
                case NotificationSeverity.Error:
                case NotificationSeverity.Warning:
                    {
                        return _warningImage;
                    }

                case NotificationSeverity.Informational:
                    {
                        return _infoImage;
                    }

                default:
                    break;
            }

            // Null leaves the image target empty for unknown severities.
            return null;
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; a two-way binding through this converter throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
