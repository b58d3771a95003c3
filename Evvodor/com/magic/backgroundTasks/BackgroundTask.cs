using System;
using System.ComponentModel;
using evranex.com.magic.config;
using evranex.com.magic.vo;
using evranex.com.utils;

namespace evranex.com.magic.backgroundTasks
{
    /// <summary>
    /// Each StartTask call gets a new BackgroundWorker. Data and handler land in instance fields,
    /// so two tasks running at once on one instance share them.
    /// </summary>
    public abstract class BackgroundTask<DataType>
    {
        protected DataType _objData;
        protected Delegate _onCompleteHandler;

        /// <summary>
        /// Runs on a worker thread. Use worker for progress or cancellation, and e.Result for
        /// output.
        /// </summary>
        protected abstract void Execute(BackgroundWorker worker, DoWorkEventArgs e);

        #region Constructor
        protected BackgroundTask()
        {
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Method to start the background task
        /// </summary>
        /// <param name="objData">Data passed to the task</param>
        /// <param name="onCompleteHandler">Handler for completion</param>
        public void StartTask(DataType objData, Delegate onCompleteHandler)
        {
            // Data and handler travel to DoWork as the single RunWorkerAsync argument.
            BackgroundTaskVO<DataType> objBackgroundTaskVO = new BackgroundTaskVO<DataType>();
            objBackgroundTaskVO.Data = objData;
            objBackgroundTaskVO.CompleteHandler = onCompleteHandler;

            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += DoWork;
            backgroundWorker.RunWorkerCompleted += OnExecutionComplete;
            backgroundWorker.RunWorkerAsync(objBackgroundTaskVO);
        }
        #endregion Public Methods

        #region Private Functions
        /// <summary>
        /// Method which executes
        /// </summary>
        /// <param name="sender">BackgroundWorker</param>
        /// <param name="e">DowWorkEventArgs</param>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundTaskVO<DataType> objBackgroundTaskVO = (BackgroundTaskVO<DataType>)e.Argument;
            // Set on the worker thread. Cleared again when the worker completes.
            _objData = objBackgroundTaskVO.Data;
            _onCompleteHandler = (Delegate)objBackgroundTaskVO.CompleteHandler;

            var objBackgroundWorker = (BackgroundWorker)sender;
            Execute(objBackgroundWorker, e);
        }

        /// <summary>
        /// After the execution completes, this function is called.
        /// This requires to dispose all the objects, like dataSet, dataTable, backgroundWorker object, etc 
        /// </summary>
        protected virtual void OnExecutionComplete()
        {
        }

        /// <summary>
        /// On BackgroundWorker Completes
        /// </summary>
        /// <param name="sender">BackgroundWorker</param>
        /// <param name="e">RunWorkerCompletedEventArgs</param>
        private void OnExecutionComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // An error of the worker is logged. The hook runs either way, so a caller that
                // checks the result itself (the reader's MD5) goes on. If the hook throws, the
                // worker is neither detached nor disposed, but the fields are still cleared.
                if (e.Error != null)
                {
                    HandleException.ExceptionLogging(Config.LogFile, "BackgroundTask ==> DoWork()" + e.Error.Message,
                                                        e.Error.StackTrace, Config.WriteLog);
                }
                OnExecutionComplete();

                BackgroundWorker objBackgroundWorker = (BackgroundWorker)sender;
                objBackgroundWorker.DoWork -= DoWork;
                objBackgroundWorker.RunWorkerCompleted -= OnExecutionComplete;
                objBackgroundWorker.Dispose();
            }
            // All Exceptions at UI level should be trapped else WPF swallows it
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "BackgroundTask ==> onExecutionComplete()" + ex.Message,
                                                    ex.StackTrace, Config.WriteLog);
            }
            finally
            {
                // Runs even when cleanup fails, so completed tasks never hold on to their data or
                // handler.
                _objData = default(DataType);
                _onCompleteHandler = null;
            }
        }
        #endregion Private Functions
    }
}
