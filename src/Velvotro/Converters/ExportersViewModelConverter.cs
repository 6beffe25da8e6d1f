/*
 * Value converter that wraps an IconsList binding value in a new ExportersViewModel, so each
 * conversion yields a fresh view model that subscribes to nothing until its Loaded command runs.
 * Any other value is logged and converts to null, and converting back always throws.
 */
using NLog;
using Velvotro.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Velvotro.Converters
{
    public class ExportersViewModelConverter : IValueConverter
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var iconsList = value as IconsList;
            if (iconsList == null)
            {
                Log.Error("Failure to convert to " + typeof(ExportersViewModel));
                return null;
            }
            return new ExportersViewModel(iconsList);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
