/*
 * Flips a bool in both directions, so a binding can show the opposite of a flag. Convert and
 * ConvertBack are the same because negation undoes itself.
 */
using System;
using System.Windows.Data;

namespace evranex.com.magic.converter
{
    /// <summary>
    /// Converts a bool to its inverse, both ways.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing a null or non-bool value throws an invalid cast here.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
