/*
 * Gives a button's visibility from two booleans, selected view and searched view, passed in that
 * order by a MultiBinding.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace evranex.com.magic.converter
{
	public class CollectionSelectionButtonVisibilityConverter : IMultiValueConverter
	{
		#region IMultiValueConverter Members

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool bIsSelectedView = (bool)values[0];
			bool bIsSearchedView = (bool)values[1];
			// Visible only when both are false; any true gives Hidden, which keeps the button's
			// layout space.
			if (bIsSelectedView == false && bIsSearchedView == false)
				return Visibility.Visible;
			else return Visibility.Hidden;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only.
			throw new NotSupportedException();
		}

		#endregion
	}
}
