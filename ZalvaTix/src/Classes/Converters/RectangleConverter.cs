/*
 * Builds a WPF Rect from a multi-binding: two values give width and height at the origin, four
 * give left, top, width and height, any other input gives an empty rectangle, and converting back
 * is refused.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace ZalvaTix.Classes.Converters
{
    public class RectangleConverter : IMultiValueConverter
    {

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null)
            {
                double left;
                double top;
                double width;
                double height;
                // Each value is turned into text and parsed with double.TryParse, which uses the
                // current thread culture and not the culture argument; for example, values 100 and
                // 50 give Rect(0, 0, 100, 50).
                if (values.Length == 2)
                {
                    if ((double.TryParse(values[0].ToString(), out width)) &&
                        (double.TryParse(values[1].ToString(), out height)))
                    {
                        return new Rect(0, 0, width, height);
                    }
                }
                else if (values.Length == 4)
                {
                    if ((double.TryParse(values[0].ToString(), out left)) &&
                        (double.TryParse(values[1].ToString(), out top)) &&
                        (double.TryParse(values[2].ToString(), out width)) &&
                        (double.TryParse(values[3].ToString(), out height)))
                    {
                        return new Rect(left, top, width, height);
                    }
                }
            }
            // Reached for null input, any other value count, or any value that does not parse.
            return new Rect(0, 0, 0, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
