/*
 * Shows a date as day.month.year. The news list binds it two ways; nothing is written back.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BeldeZo.Core
{
    public class DateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime))
                return null;

            return ((DateTime)value).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
