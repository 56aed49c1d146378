/*
 * Multi-binding converter that returns true only when the first bound value is a boolean true.
 * Later values are ignored, and null, empty or non-boolean input gives false. ConvertBack returns
 * a two-element array of false whatever the target types.
 */
using System;
using System.Windows.Data;

namespace CalneVio.Shell.ViewModel
{
    public class IsOneValueTrueConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
            {
                return false;
            }
            if (values.Length > 0)
            {
                var enabled = values[0] as bool?;
                if(enabled.HasValue && enabled.Value)
                {
                    return true;
                }
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            object[] objects = new object[2];
            objects[0] = false;
            objects[1] = false;
            return objects;
        }
        #endregion
    }
}
