/*
 * Picks one of two notification icons from the application resources, depending on whether an
 * unread count is zero, for one-way binding.
 */
using evranex.com.magic.vm;
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media.Imaging;
using System.Windows;

namespace evranex.com.magic.converter
{
    [ValueConversion(typeof(Int32), typeof(BitmapImage))]
    public class UnreadNotificationCountToIconConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // The value must be a boxed int. Any nonzero count, including a negative one, gives
            // the on icon. If the resource is missing or is not a BitmapImage, the result is null.
            if ((int)value != 0)
            {
                return Application.Current.Resources["NotificationsOn"] as BitmapImage;
            }
            else
            {
                return Application.Current.Resources["NotificationsOff"] as BitmapImage;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
