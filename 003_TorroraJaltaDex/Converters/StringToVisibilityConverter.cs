namespace CalneVio.AutoUpdate.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Converter from a string to visibility enumeration.
    /// </summary>
    public class StringToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Convert a text to the visibility enumeration.
        /// </summary>
        /// <param name="value">The text to convert.</param>
        /// <param name="targetType">The target type is ignored.</param>
        /// <param name="parameter">The parameter is ignored.</param>
        /// <param name="culture">The CultureInfo is ignored.</param>
        /// <returns>The visibility enum of collapsed if empty or visible if a valid string.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-string value other than null throws InvalidCastException here; a null value
            // casts to a null string.
            string text = (string)value;

            // Null and "" both collapse, but a whitespace-only string still counts as text and
            // shows.
            bool isEmpty = string.IsNullOrEmpty(text);

            // Collapsed also frees the element's layout space, unlike Hidden.
            return isEmpty ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Converts back is not implemented.
        /// </summary>
        /// <param name="value">Ignored.</param>
        /// <param name="targetType">Ignored.</param>
        /// <param name="parameter">Ignored.</param>
        /// <param name="culture">Ignored.</param>
        /// <returns>Throws an exception.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter.
            throw new NotImplementedException();
        }
    }
}
