/*
 * Turns three bound values (percentage, downloading flag, executing flag) into download status
 * text. Any failure yields empty text.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace evranex.com.magic.converter
{
	public class DownloadInfoConverter : IMultiValueConverter
	{
		#region IMultiValueConverter Members

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				// The values are unboxed with exact types, so a long or double, or fewer than
				// three values, throws and the catch returns "".
				int iPercentage = (int)values[0];
				Boolean bDownloading = (Boolean)values[1];
				Boolean bExecuting = (Boolean)values[2];

				if (iPercentage < 0 || bExecuting)
					return string.Empty;

				// 42 while downloading gives "DOWNLOADING_TEXT: 42%", and otherwise "42%
				// DOWNLOADED_TEXT".
				if (bDownloading)
					return evranex.Properties.Resources.DOWNLOADING_TEXT + ": " + iPercentage + "%";
				else
					return iPercentage + "% " + evranex.Properties.Resources.DOWNLOADED_TEXT;
			}
			catch (Exception) {
				return string.Empty;
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
