/*
 * Performs one notification step per run. If the notification pop-up is hidden, it asks the
 * service for the user's notifications on the UI thread through the dispatcher. Otherwise it
 * blocks this worker thread for ten minutes and then restarts the notifications repeater on the UI
 * thread.
 */
namespace evranex.com.magic.backgroundTasks
{
    using evranex.com.magic.config;
    using evranex.com.magic.model;
    using evranex.com.magic.vo;
    using evranex.com.magic.vm;
    using evranex.com.utils;
    using Newtonsoft.Json;
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows;

    class NotificationsSynchronizer : BackgroundTask<object>
    {
        #region Globals

        public static BackgroundTask<object> Instance = new NotificationsSynchronizer();

        #endregion
        #region Constructors and Destructors
        private NotificationsSynchronizer()
        {
        }

        #endregion

        #region Methods
        
        protected override void Execute(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (!NotificationItemsVM.Instance.NotificationPopUpVisibility)
            {
                // Dispatcher.Invoke blocks the worker until the UI thread has made the request.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        ServiceManager.Instance.GetNotifications(LoginVM.Instance.UserName, LoginVM.Instance.Token);
                    }));
            }
            else
            {
                // 10 × 60 × 1000 = 600000 milliseconds, which is ten minutes. The wait runs on the
                // worker thread, so the UI stays responsive.
                Thread.Sleep(10*60*1000);
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    NotificationItemsVM.Instance.StartTaskRepeater();
                }));
            }

        }

        #endregion
    }
}
