/*
 * Value converter that adds an offset to a number on the way to the binding target and subtracts
 * the same offset on the way back, so a round trip returns the original value. The offset is the
 * converter parameter when it converts to a double, otherwise Delta.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ZalvaTix.Classes
{
    /// <summary>
    /// SizeConverter - widens width of control by Delta.
    /// Converter is two-side.
    /// </summary>
    public class SizeConverter : IValueConverter
    {
        /// <summary>
        /// Argument applied to conversion if no converter parameter is passed
        /// </summary>
        public double Delta { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = GetDoubleValue(value, 0);
            double delta = GetDoubleValue(parameter, Delta);
            // Example: value 100 with parameter "20" gives 120, and ConvertBack of 120 with the
            // same parameter gives 100.
            return val + delta;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = GetDoubleValue(value, 0);
            double delta = GetDoubleValue(parameter, Delta);
            return val - delta;
        }

        private static double GetDoubleValue(object parameter, double defaultValue)
        {
            double result;
            if (parameter != null)
            {
                try
                {
                    // Uses the invariant culture, so a string parameter such as "1.5" reads as 1.5
                    // whatever the UI culture is. A null input or any failed conversion falls back
                    // to defaultValue, which is 0 for the bound value.
                    result = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
                }
                catch
                {
                    result = defaultValue;
                }
            }
            else
            {
                result = defaultValue;
            }
            return result; 
        }

    }
}
