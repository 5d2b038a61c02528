/*
 * Upper-cases a bound value's text for display. Converting back returns the value unchanged.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Zaldevo.Droid.Views.Helpers
{
    public class UpperConverter : IMvxValueConverter
    {
        public UpperConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Uses the current culture's casing rules. The value must be non-null because ToString
            // is called on it directly.
            return value.ToString().ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
