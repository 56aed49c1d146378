using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Maps a bound device to a Visibility.
    /// </summary>
    public class LogSettingVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With no device bound, the log settings stay hidden.
            if (value == null)
            {
                return Visibility.Collapsed;
            }

            // A bound value that is not an IDevice throws InvalidCastException here instead of
            // falling back to a visibility.
            IDevice device = (IDevice)value;

            // Only PDA devices hide the log settings; every other form factor shows them.
            if(device.FormFactor == DeviceFormFactor.PDA)
            {
                return Visibility.Collapsed;
            }
           
            return Visibility.Visible;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. 
        /// </returns>
        /// <exception cref="NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a TwoWay binding reaches this throw.
            throw new NotSupportedException();
        }
    }
}
