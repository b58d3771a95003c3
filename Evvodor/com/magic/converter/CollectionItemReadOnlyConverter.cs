/*
 * Combines several bound boolean values into one, returning true only when none of them is true;
 * converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace evranex.com.magic.converter
{
    internal class CollectionItemReadOnlyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var value = false;

            try
            {
                foreach (var v in values)
                {
                    // A null or non-bool entry throws here, and the catch ends the loop, so later
                    // values are ignored.
                    var result = (bool)v;
                    value = value ? value : result;
                }
            }
            catch (Exception)
            {

            }

            // Example: {false, true} gives false, and an empty array gives true.
            return !value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
