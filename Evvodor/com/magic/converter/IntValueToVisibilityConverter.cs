/*
 * Shows or hides an element depending on whether a bound int is in a list loaded by SetValues. The
 * flag decides whether listed values are the visible ones or the hidden ones. It returns only
 * Visible or Hidden, never Collapsed, and ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;

namespace evranex.com.magic.converter
{
    [ValueConversion(typeof(Int32), typeof(Visibility))]
    public class IntValueToVisibilityConverter : IValueConverter
    {
        private List<int> _objList = new List<int>();
        private bool _bVisibilityFlag;

        /// <summary>
        /// For example, "1, 3 ,5" loads [1,3,5], and an empty or blank string leaves the list
        /// empty. A token that is not a number throws FormatException after the earlier numbers
        /// have been added.
        /// </summary>
        public void SetValues(string strList, bool bFlag)
        {
            _bVisibilityFlag = bFlag;
            
            _objList.Clear();
            strList = strList.Trim();
            if (!string.IsNullOrEmpty(strList))
            {
                string[] strListArray = strList.Split(',');
                for (int i = 0; i < strListArray.Length; i++)
                {
                    _objList.Add(int.Parse(strListArray[i].Trim()));
                }
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility objVisibility;
            
            // For example, with list [2,4] and the flag false, 4 gives Hidden and 3 gives Visible;
            // with the flag true the results are swapped.
            if (_bVisibilityFlag)
            {
                if (_objList.Contains((int)value))
                {
                    objVisibility = Visibility.Visible;
                }
                else
                {
                    objVisibility = Visibility.Hidden;
                }
            }
            else
            {
                objVisibility = _objList.Contains((int)value) ? Visibility.Hidden : Visibility.Visible;
            }
            
            return objVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
