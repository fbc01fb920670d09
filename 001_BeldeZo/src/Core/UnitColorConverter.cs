/*
 * Maps a dotted unit code to a colour: the first segment picks the base colour, and every segment,
 * the first one included, brightens it once, so longer codes get lighter shades. The conversion
 * works one way only.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace BeldeZo.Core
{
    public class UnitColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            string[] data = (value as string).Split('.');
            Color color = Color.White;

            switch (data[0])
            {
                case "7":
                    color = Color.Red;
                    break;
                case "8":
                    color = Color.Green;
                    break;
                case "9":
                    color = Color.Blue;
                    break;
                case "10":
                    color = Color.Gray;
                    break;
            }

            // Example: "8.3.1" has three segments, so each channel of green is multiplied by 1.2
            // three times, about 1.73 in all. Channels that are zero stay zero.
            for (int i = 0; i < data.Length; i++)
            {
                color = new Color(color.R * 1.2f, color.G * 1.2f, color.B * 1.2f);
            }

            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
