using System;
using System.Globalization;
using System.Windows.Data;

namespace evranex.com.magic.converter
{
    /// <summary>
    /// Converter class for product poll info label
    /// </summary>
    [ValueConversion(typeof(String), typeof(String))]
    public class PollInfoConverter : IValueConverter
    {
        /// <summary>
        /// Convert value for product poll info label
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="targetType">targetType</param>
        /// <param name="parameter">parameter</param>
        /// <param name="culture">culture</param>
        /// <returns>value</returns>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Appends a percent sign, e.g. 45 gives "45%" and null gives "%". The value's own
                // ToString is used, so the culture argument is ignored.
                return value + "%";
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Convert back value for product poll info label
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="targetType">targetType</param>
        /// <param name="parameter">parameter</param>
        /// <param name="culture">culture</param>
        /// <returns>value</returns>
        /// <exception cref="NotSupportedException">Only one way binding</exception>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a two-way binding using this converter throws here.
            throw new NotSupportedException();
        }
    }
}
