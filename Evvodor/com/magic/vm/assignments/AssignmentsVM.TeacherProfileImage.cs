/*
 * Downloads teacher profile pictures and records where each one was saved.
 * StartAsynchronousDownload tags each download with its assignment ID. When the download finishes,
 * TeacherProfileImageDownloadCompleted looks for a loaded assignment with that ID. If one is
 * found, it gets the local file URI and its AssignmentDetails row is updated. Otherwise the ID and
 * URI are queued in _lstPendingTeacherImagePaths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evranex.com.magic.config;
using MvvmFoundation.Wpf;
using System.Windows.Forms;
using evranex.com.magic.model;
using evranex.com.magic.vo;
using evranex.com.utils;
using evranex.com.magic.interfaces;
using FocusVMLib;

namespace evranex.com.magic.vm.assignments
{
    public partial class AssignmentsVM : ObservableObject, IActionableObject
    {
        /// <summary>
        /// Starts one teacher picture download; the assignment ID rides along in ExtraInfo so the
        /// completion handler can find the matching assignment.
        /// </summary>
        private void StartAsynchronousDownload(string strURL, string strLocation, string strAssignmentID)
        {
            // Each call creates a new client and overwrites the field, so the field only refers to
            // the most recent download.
            _objDownloadClient = new DownloadFileAsyncExtended();
            _objDownloadClient.DownloadCompleted += new EventHandler<FileDownloadCompletedEventArgs>(TeacherProfileImageDownloadCompleted);
            DownloadParams objImageDownloadParams = new DownloadParams();
            objImageDownloadParams.Uri = new Uri(strURL);
            objImageDownloadParams.Path = strLocation;
            objImageDownloadParams.ExtraInfo = strAssignmentID;

            // The teacher pictures' folder is not there on a new data folder (nor after the content is deleted).
            CommonUtil.createDirectory(Config.TeacherProfileImagePath);
            _objDownloadClient.DowloadFileAsync(strURL, strLocation, objImageDownloadParams, false, true);
        }

        private void TeacherProfileImageDownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
        {
            try
            {
                DownloadFileAsyncExtended objDownLoadClient = (DownloadFileAsyncExtended)sender;
                // Unsubscribing lets the finished client drop its reference to this view model.
                // Delegate equality means this new delegate instance removes the one added when
                // the download started.
                objDownLoadClient.DownloadCompleted -= new EventHandler<FileDownloadCompletedEventArgs>(TeacherProfileImageDownloadCompleted);
                DownloadParams param = (DownloadParams)e.userToken;
                // ToList copies the collection before searching, and the match compares the
                // assignment ID with the string held in ExtraInfo.
                AssignmentVM objAssignment = _objAssignments.ToList().Find(delegate(AssignmentVM objTemp) { return objTemp.ID == param.ExtraInfo; });
                if (objAssignment != null)
                {
                    objAssignment.TeacherProfileImagePath = "file:///" + param.Path.ToString().Replace("\\", "/");
                    string strQuery = "update AssignmentDetails set TeacherProfileImagePath = '" + EscapeSqlLiteral(objAssignment.TeacherProfileImagePath) + "' where AssignmentID = '" + EscapeSqlLiteral(objAssignment.ID) + "'";
                    DatabaseManager.Instance.UpdateAssignmentDetails(strQuery);
                }
                else
                {
                    // Convert.ToInt32 throws on a non-numeric ID; the catch below logs that
                    // exception, and nothing is queued.
                    _lstPendingTeacherImagePaths.Add(new KeyValuePair<int, string>(Convert.ToInt32(param.ExtraInfo), "file:///" + param.Path.ToString().Trim().Replace("\\", "/")));
                }
            }
            catch (Exception exc)
            {
                HandleException.ExceptionLogging(Config.LogFile, "DownloadCompleted() " + exc.Message, exc.StackTrace, Config.WriteLog);
            }
        }

        private static string EscapeSqlLiteral(object value)
        {
            // Doubling quotes keeps the value inside the SQL string literal, so O'Brien becomes
            // O''Brien; a null value yields an empty string.
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }
    }
}
