/*
 * Runs annotation synchronization with the server as a background task. Execute checks network
 * availability and, only when it is available, passes the sync call to the UI dispatcher. The
 * constructor is private, so the task is used through the single static Instance.
 */
using System;
using System.ComponentModel;
using evranex.com.magic.vm;
using evranex.com.utils;
using evranex.com.magic.config;
using evranex.com.magic.model;
using System.Data.Linq;
using System.Windows;

namespace evranex.com.magic.backgroundTasks
{
    class AnnotationsSynchronizer : BackgroundTask<object>
    {
        private AnnotationsSynchronizer() { }

        /// <summary>
        /// Executes Annotation syncronization in background
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="e"></param>
        override protected void Execute(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // Synchronize only if network is available
            if (Network.IsAvailable == true)
            {
                // Dispatcher.Invoke is synchronous, so the worker thread blocks until the
                // manager's sync call has finished on the UI thread.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        AnnotationsManager.Instance.AutoSunchronizeAnnotationDataWithServer();
                    }));
            }
        }
        // Singleton pattern
        public new static BackgroundTask<object> Instance = new AnnotationsSynchronizer();
    }
}
