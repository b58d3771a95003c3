/*
 * Formats a notification's DateTime as display text. If the value falls on the current local
 * calendar day, the result is the localized today text followed by the time. Otherwise it is the
 * date followed by the time. The conversion runs one way only, and ConvertBack throws.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using evranex.Properties;

namespace evranex.com.magic.converter
{
    [ValueConversion(typeof(DateTime), typeof(String))]
    public class NotificationItemDateConverter : IValueConverter
    {
        #region IValueConverter Members


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-DateTime value throws here.
            DateTime dtValue = (DateTime)value;
            String strToday;
            String strTime;

            DateTime dtToday = DateTime.Now;
            strToday = dtToday.ToString("MM/dd/yyyy");

            StringBuilder sb = new StringBuilder();

            strTime = dtValue.ToString("hh:mm tt");

            // Both sides use the same month/day/year pattern, so only the calendar day is compared
            // and the time of day is ignored. A value from this morning shows the TODAY_TEXT
            // resource followed by a time such as 09:15 AM.
            if (dtValue.ToString("MM/dd/yyyy") == strToday) //For Today
            {
                sb.Append(Resources.TODAY_TEXT);
                sb.Append(" ");
                sb.Append(strTime);
                return sb.ToString();
            }
            else
            {
                sb = new StringBuilder();
                // Any other day, past or future, shows the day, the abbreviated month name and the
                // four-digit year, followed by the same 12-hour time.
                sb.Append(dtValue.ToString("dd-MMM-yyyy"));
                sb.Append(" ");
                sb.Append(strTime);

                return sb.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
