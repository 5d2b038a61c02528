/*
 * Appends a currency label to a bound value's text for display. Converting back hands the value
 * through unchanged.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Zaldevo.Droid.Views.Helpers
{
    public class AmountConverter : IMvxValueConverter
    {
        private string _currency;
        
        public AmountConverter(string currency)
        {
            _currency = currency ?? "€";
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToString is called directly, so the value must be non-null. For example, 12.5 with
            // the default label becomes "12.5 €".
            return value.ToString() + " " + _currency;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
