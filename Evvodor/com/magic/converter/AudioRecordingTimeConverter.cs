/*
 * Turns a bound integer, halved to get seconds, into a zero-padded "HH : MM : SS" string for
 * one-way WPF bindings; converting back throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace evranex.com.magic.converter
{
    class AudioRecordingTimeConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string timeString = string.Empty;
            string strMinutes = string.Empty;
            string strSeconds = string.Empty;
            string strHours = string.Empty;

            // The value must be a boxed int, since unboxing any other type throws; integer halving
            // drops a remainder, so 7322 gives 3661 seconds, which becomes "01 : 01 : 01".
            int totalSeconds = (int)value / 2;

            int hours = totalSeconds / 3600;
            // A zero is added only below 10, so 100 hours stays three digits.
            strHours = (hours < 10) ? "0" + hours.ToString() : hours.ToString();
            totalSeconds = totalSeconds % 3600;

            int minutes = totalSeconds / 60;
            strMinutes = (minutes < 10) ? "0" + minutes.ToString() : minutes.ToString();
            totalSeconds = totalSeconds % 60;

            strSeconds = (totalSeconds < 10) ? "0" + totalSeconds.ToString() : totalSeconds.ToString();            

            timeString = strHours + " : " + strMinutes + " : " + strSeconds;
            return timeString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
