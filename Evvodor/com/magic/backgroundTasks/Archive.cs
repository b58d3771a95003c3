/*
 * Archives downloaded products in the background. For each product in the task data, it removes
 * the local zip file if one exists, and otherwise the extracted product directory. It then marks
 * the product as not downloaded in the database, deletes its resource rows and switches its view
 * model to the archived state on the UI thread. IDs of products that succeed are collected into a
 * comma-separated string, and failures are logged and flagged. Both values go to the completion
 * handler once execution ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using evranex.com.magic.config;
using evranex.com.magic.vm;
using evranex.com.utils;
using System.Windows;
using evranex.com.magic.model;
using System.ComponentModel;

namespace evranex.com.magic.backgroundTasks
{
    class Archive : BackgroundTask<List<ProductViewModel>>
    {
        /// <summary>
        /// Set when any product fails during the current run, and reset at the start of each
        /// Execute.
        /// </summary>
        private bool _bErrorInArchiving;
        /// <summary>
        /// Comma-separated IDs of the products archived successfully: "A" after the first, then
        /// "A,B". Reset at the start of each Execute.
        /// </summary>
        private string _strIDs;

        private Archive() { }
        protected override void Execute(BackgroundWorker worker, DoWorkEventArgs e)
        {
            _strIDs = string.Empty;
            _bErrorInArchiving = false;

            foreach (var objProduct in _objData)
            {
                try
                {
                    FileInfo objArchivedFile = new FileInfo(objProduct.ProductRootDirectory  + "/"
                         + objProduct.ID + CommonUtil.ConcatenateString(".",
                        "zip"));

                    // Only one of the zip file or the directory is removed per product, so when
                    // the zip exists any extracted directory stays on disk.
                    if (objArchivedFile.Exists)
                    {
                        objArchivedFile.Delete();
                    }
                    else
                    {
                        DirectoryInfo directory = new DirectoryInfo(objProduct.ProductRootDirectory + "\\" + objProduct.ID);
                        if (directory.Exists)
                        {
                            // Clears attributes such as read-only on every nested file first,
                            // because a recursive Delete fails on read-only files.
                            SetAttributesNormal(directory);
                            directory.Delete(true);
                        }
                    }
                    // Database changes run only after the file removal succeeds. If the deletion
                    // throws, the product keeps its database state and its ID is not recorded.
                    DatabaseManager.Instance.UpdateIsProductDownloaded(objProduct.ID,"NO".ToUpper(),-1,-1,null,"NO");
                    DatabaseManager.Instance.DeleteProductResources(LoginVM.Instance.UserName, objProduct.ID);
                    DatabaseManager.Instance.DeleteProductResourcesTeacherSubmission(LoginVM.Instance.UserName, objProduct.ID);
                    // The view model change is made on the UI thread, which owns the bound
                    // objects.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                                    {
                                        objProduct.SetToArchivedState();
                                    }));
                    if (string.IsNullOrEmpty(_strIDs))
                    {
                        _strIDs = objProduct.ID;
                    }
                    else
                    {
                        _strIDs = _strIDs + "," + objProduct.ID;
                    }
                }
                catch (Exception ex)
                {
                    // A failed product is deselected and the loop moves on to the next one, so one
                    // failure does not stop the batch.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                             {
                                 objProduct.Selected = false;
                             }));
                    _bErrorInArchiving = true;
                    HandleException.ExceptionLogging(Config.LogFile, "Error in archiving: " + ex.Message.ToString(),
                        ex.StackTrace, Config.WriteLog);
                }
            }
        }
        /// <summary>
        /// Recurses into subdirectories before resetting the files at each level. The attributes of
        /// the directories themselves are left unchanged.
        /// </summary>
        private void SetAttributesNormal(DirectoryInfo objDirectory)
        {
            foreach (var directory in objDirectory.GetDirectories())
            {
                SetAttributesNormal(directory);
            }
            foreach (var file in objDirectory.GetFiles())
            {
                file.Attributes = FileAttributes.Normal;
            }
        }
        protected override void OnExecutionComplete()
        {
            if (_onCompleteHandler != null)
            {
                // DynamicInvoke passes the error flag and the ID string as two positional
                // arguments, so the handler's parameters must accept a bool and a string in that
                // order.
                _onCompleteHandler.DynamicInvoke(new object[] { _bErrorInArchiving, _strIDs });
            }
        }

        public new static BackgroundTask<List<ProductViewModel>> Instance = new Archive();
    }
}
