/*
 * Combines several bound values into one Visibility by logical OR: Visible when any value is true,
 * and Hidden otherwise or when the list is empty; converting back is unsupported.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace evranex.com.magic.converter
{
    class BoolOrToVisivilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isTrue = false;
            try
            {
                // The loop stops at the first true; a null or non-bool value throws into the empty
                // catch and ends the loop early, so {UnsetValue, true} yields Hidden.
                foreach (var value in values)
                {
                    bool current = (bool)value;
                    isTrue = (isTrue ? true : current);
                    if (isTrue)
                        break;
                }
            }
            catch (Exception)
            { }
            return isTrue ? Visibility.Visible : Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
