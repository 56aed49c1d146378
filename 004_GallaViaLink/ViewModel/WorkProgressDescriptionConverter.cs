/*
 * Multi-binding converter that turns a progress object into its toast description. It needs
 * exactly two values and returns null otherwise, but reads only the first. When that value is not
 * an INotifyProgress, or its description is null or empty, the localized processing text from
 * Language is returned. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Torrora.Common.Utilities;
using CalneVio.Common.Resources;

namespace CalneVio.Shell.ViewModel
{
    public class WorkProgressDescriptionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length != 2)
            {
                return null;
            }

            var progress = values[0] as INotifyProgress;

            if (progress == null || string.IsNullOrEmpty(progress.ToastDescription))
            {
                return Language.___ProgressProcessing;
            }

            return progress.ToastDescription;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
