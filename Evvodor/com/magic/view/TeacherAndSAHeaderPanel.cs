using System;
using System.Windows;
using System.Windows.Controls;
using evranex.com.magic.config;
using evranex.com.magic.converter;
using evranex.com.magic.enums;
using evranex.com.magic.events;
using evranex.com.magic.vm;
using evranex.com.utils;

namespace evranex.com.magic.view
{
    public partial class TeacherAndSAHeaderPanel : UserControl
    {
        public TeacherAndSAHeaderPanel()
        {
            InitializeComponent();

            BoolToVisibilityConverter syncVisibilityOfComponent = new BoolToVisibilityConverter();
            // Collapsed, not Hidden, so a hidden sync grid gives up its space in the row.
            syncVisibilityOfComponent.Value_False = Visibility.Collapsed;

            // Tracks SyncVisibility on the shared ComponentVisibilityManager instance.
            SyncGrid.SetBinding(Grid.VisibilityProperty, CommonUtil.GetBinding("SyncVisibility", syncVisibilityOfComponent, ComponentVisibilityManager.Instance, PropertyType.VISIBILITY));

            // Static event. It is removed on Unloaded so it does not keep this panel alive.
            ComponentViewManager.ShowComponentEvent += OnShowComponentEvent;
        }

        /// <summary>
        ///     Show / Hide user component ui
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnShowComponentEvent(object sender, ShowComponentEventArgs e)
        {
            if (e.Type == Component.SHELF)
            {
                // The role is compared by enum name against the string from login. It must be
                // TEACHER or SCHOOL_ADMIN, and the config switch must also allow the button.
                ComponentVisibilityManager.Instance.AdminButtonVisible = (LoginVM.Instance.UserTypeInJSON == UserType.TEACHER.ToString() || LoginVM.Instance.UserTypeInJSON == UserType.SCHOOL_ADMIN.ToString()) && Config.AdminButtonVisible;

                return;
            }
            // Showing any other component hides the admin button.
            ComponentVisibilityManager.Instance.AdminButtonVisible = false;
        }

        /// <summary>
        ///     Manually open admin panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void ShowAdminPanel(object sender, RoutedEventArgs e)
        {
            AdminPanelManager.Instance.OpenAdminPanel();
        }

        /// <summary>
        ///     Unloaded the UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ComponentViewManager.ShowComponentEvent -= OnShowComponentEvent;
        }

		/// <summary>
		///     Starts a sync
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void BtnSync_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.HeaderPanelVM.Sync();
        }
    }
}
