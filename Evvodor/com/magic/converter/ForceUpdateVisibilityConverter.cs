/*
 * Turns an integer binding value into a Visibility in one of two modes chosen by SetValues. With
 * the flag off, values in the configured list are hidden and all others are visible. With it on,
 * everything is hidden unless ForceUpdate is set and the value is 100.
 */
namespace evranex.com.magic.converter {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(System.Int32), typeof(Visibility))]
    public class ForceUpdateVisibilityConverter : IValueConverter {
        private List<System.Int32> _objList = new List<System.Int32>();
        private Boolean _bVisibilityFlag = false;

        public Boolean ForceUpdate = false;

        /// <summary>
        /// The list is cleared before parsing, so "3, 7" stores 3 and 7. A null strList throws on
        /// Trim, and a non-numeric entry makes Int32.Parse throw after the earlier entries were
        /// already added.
        /// </summary>
        public void SetValues(String strList, Boolean bFlag) {
            this._bVisibilityFlag = bFlag;

            _objList.Clear();
            strList = strList.Trim();

            if (!String.IsNullOrEmpty(strList)) {
                String[] strListArray = strList.Split(',');
                for (int i = 0; i < strListArray.Length; i++) {
                    _objList.Add(Int32.Parse(strListArray[i].Trim()));
                }
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            Visibility objVisibility;
            if (this._bVisibilityFlag) {
                if (ForceUpdate && ((System.Int32)value) == 100) {
                    objVisibility = Visibility.Visible;
                } else {
                    objVisibility = Visibility.Hidden;
                }
            } else {
                objVisibility = _objList.Contains((System.Int32)value) ? Visibility.Hidden : Visibility.Visible;
            }
            return objVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

    
}
