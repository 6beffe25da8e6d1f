/*
 * Base of the converters that only convert from the source to the view; converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Velvotro.Converters.Base
{
    public abstract class OneWayValueConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
