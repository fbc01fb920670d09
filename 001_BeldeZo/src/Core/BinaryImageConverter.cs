/*
 * Turns stored image bytes into an image source, one way only. Without bytes it gives the
 * Placeholder, which is none here; the image converters built on it name their own.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace BeldeZo.Core
{
    public class BinaryImageConverter : IValueConverter
    {
        protected virtual ImageSource Placeholder { get { return null; } }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var data = value as byte[];
            if (data == null || data.Length == 0)
                return Placeholder;

            return ImageSource.FromStream(() => new MemoryStream(data));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
