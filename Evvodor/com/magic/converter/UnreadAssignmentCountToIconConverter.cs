/*
 * Picks one of two application-level image resources from an unread-assignment count. ConvertBack
 * is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media.Imaging;

namespace evranex.com.magic.converter
{
    [ValueConversion(typeof(Int32), typeof(System.Windows.Media.Imaging.BitmapImage))]
    public class UnreadAssignmentCountToIconConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any nonzero count, including a negative one, gives AssignmentBubble. Zero gives
            // Assignment. If a resource is missing or is not a BitmapImage, the result is null.
            int iCount = (int)value;
            if (iCount != 0)
                return Application.Current.Resources["AssignmentBubble"] as BitmapImage;
            else
                return Application.Current.Resources["Assignment"] as BitmapImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
