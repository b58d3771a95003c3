/*
 * User control that opens its MultiLanguagePopup when either TeacherAndSAUserInfo or
 * LearnerLogoutPopup raises its static ShowMultiLanguagePopUpEvent. When loaded, it raises its own
 * static SetMultiLanguagePopUpMargin event so that outside listeners can adjust its margin.
 */
using evranex.com.magic.converter;
using evranex.com.magic.vm;
using evranex.com.utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Binding = System.Windows.Data.Binding;

namespace evranex.com.magic.view
{
    public partial class MultiLanguagePopUp : UserControl
    {
        public MultiLanguagePopUp()
        {
            InitializeComponent();
            TeacherAndSAUserInfo.ShowMultiLanguagePopUpEvent += ShowPopUp;
            LearnerLogoutPopup.ShowMultiLanguagePopUpEvent += ShowPopUp;
        }

        public void ShowPopUp(object sender, EventArgs e)
        {
            MultiLanguagePopup.IsOpen = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // With no subscribers the event is null and loading does nothing further.
            if (SetMultiLanguagePopUpMargin != null)
            {
                SetMultiLanguagePopUpMargin(this, new EventArgs());
            }
        }

        public static event EventHandler SetMultiLanguagePopUpMargin;
    }
}
