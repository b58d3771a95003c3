/*
 * Maps a bool to one of two Visibility values that can be set. By default true gives Visible, the
 * zero value of the enum, and false gives Hidden, so a hidden element keeps its layout space.
 * Binding is one-way only, and ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace evranex.com.magic.converter
{
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class BoolToVisibilityConverter : IValueConverter
    {
        private Visibility _onTrue;
        private Visibility _onFalse = Visibility.Hidden;

        public Visibility Value_True
        {
            get { return _onTrue; }
            set { _onTrue = value; }
        }

        public Visibility Value_False
        {
            get { return _onFalse; }
            set { _onFalse = value; }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value fails on unboxing, and a value that is not a bool throws
            // InvalidCastException.
            return (bool)value ? Value_True : Value_False;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
