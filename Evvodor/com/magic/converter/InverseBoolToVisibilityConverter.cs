/*
 * Maps one bool to a Visibility with the sense inverted: false returns Value_True and true returns
 * Value_False. With the defaults, false gives Visible and true gives Hidden; converting back is
 * unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace evranex.com.magic.converter
{
    /// <summary>
    /// Converts a bool to a Visibility enum value.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Unset, this holds Visibility.Visible, the enum's zero value.
        /// </summary>
        private Visibility _onTrue;

        public Visibility Value_True {
            get { return _onTrue; }
            set { _onTrue = value; }}

        public Visibility Value_False
        {
            get { return _onFalse; }
            set { _onFalse = value; }
        }
        public  Object Convert(Object value,
                              Type targetType,
                              Object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // Null or non-bool input throws here, as nothing catches the cast.
            return ((bool)value == false) ? Value_True : Value_False;
        }

        public Object ConvertBack(Object value,
                                Type targetType,
                                Object parameter,
                                System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returned for a true input.
        /// </summary>
        private Visibility _onFalse = Visibility.Hidden;
    }
}
