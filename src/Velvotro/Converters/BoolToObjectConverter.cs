/*
 * Maps a bool binding value to TrueValue or FalseValue.
 */
using System;
using Velvotro.Converters.Base;

namespace Velvotro.Converters
{
    public class BoolToObjectConverter : OneWayValueConverter
    {
        public object TrueValue { get; set; }

        public object FalseValue { get; set; }

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws when value is null or not a bool.
            if ((bool)value)
            {
                return TrueValue;
            }

            return FalseValue;
        }
    }
}
