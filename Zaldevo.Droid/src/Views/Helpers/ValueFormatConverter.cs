/*
 * Formats a bound decimal with exactly two fractional digits. Converting back returns the value
 * unchanged.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Zaldevo.Droid.Views.Helpers
{
    public class ValueFormatConverter : IMvxValueConverter
    {
        public ValueFormatConverter(string currency)
        {   
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed decimal or the cast throws. Under the current culture,
            // 3.5m becomes "3.50" and 2.004m becomes "2.00".
            return ((decimal)value).ToString("F2");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
