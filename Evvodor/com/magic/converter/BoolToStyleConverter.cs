/*
 * Maps a boolean binding value to one of two styles: false yields StyleOnFalse and true yields
 * StyleOnTrue. Only one-way binding works, because converting back throws.
 */
namespace evranex.com.magic.converter {
    using System;
    using System.Windows;
    using System.Windows.Data;
    
    #region DictionaryPartConverter
    class BoolToStyleConverter : IValueConverter {

        // Converter for style values
        public Style StyleOnTrue { get; set; }
        public Style StyleOnFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // A null or non-boolean value makes this cast throw.
            if (!(bool)value)
                return StyleOnFalse;

            return StyleOnTrue;
        }


        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    
    }
    #endregion

}
