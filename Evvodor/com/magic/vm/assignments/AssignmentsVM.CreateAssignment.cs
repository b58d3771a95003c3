/*
 * Builds an assignment view model from a dynamically typed assignment record, copying its fields
 * into an AssignmentDetailVO and filling absent ones with empty strings or false. A record tied to
 * a product that is not in the loaded products list yields null instead of a view model. For the
 * teacher's profile picture, it either starts a download into the configured image folder or falls
 * back to a path stored under the assignment ID. IsPlainFileName guards the local file name before
 * it is appended to that folder.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using MvvmFoundation.Wpf;
using Ionic.Zip;

using System.Linq;
using evranex.com.magic.config;
using evranex.com.magic.vm;
using evranex.com.magic.vo;
using evranex.com.magic.model;
using evranex.com.magic.interfaces;
using Ionic.Zlib;


namespace evranex.com.magic.vm.assignments
{
    public partial class AssignmentsVM : ObservableObject, IActionableObject
    {
        #region Create Assignment VM

        /// <summary>
        /// Returns null when the record names a product that is not loaded, so callers must be
        /// ready to skip a null result. Records without productDetailSO are never filtered this
        /// way.
        /// </summary>
        private AssignmentVM CreateAssignment(dynamic dynAssignmentInfo)
        {
            AssignmentDetailVO objAssignmentDetail = new AssignmentDetailVO();
            if (dynAssignmentInfo.productDetailSO != null)
            {
                objAssignmentDetail.ProductID = dynAssignmentInfo.productDetailSO.id;
                // Copies the product collection to a list before searching it, and matches on ID
                // only.
                var vmCheckProduct = ProductsViewModel.Instance.Products.ToList().Find(obj => obj.ID == objAssignmentDetail.ProductID);
                if (vmCheckProduct == null) return null;
            }
            objAssignmentDetail.ID = dynAssignmentInfo.assignmentId;
            // Missing text fields become "" and missing flags become false, so later Trim and
            // boolean checks do not meet null.
            objAssignmentDetail.Description = dynAssignmentInfo.description != null ? dynAssignmentInfo.description : "";
            objAssignmentDetail.Title = dynAssignmentInfo.title;
            objAssignmentDetail.CreatedDate = Convert.ToString(dynAssignmentInfo.createdDate);
            objAssignmentDetail.IsBookPrompt = dynAssignmentInfo.isBookPrompt != null ? dynAssignmentInfo.isBookPrompt : false;
            objAssignmentDetail.DueStatus = dynAssignmentInfo.dueStatus != null ? dynAssignmentInfo.dueStatus : false;
            string strDueOn = dynAssignmentInfo.dueDateString;
            // An empty or missing due date leaves DueOn at the value object's default.
            if (!string.IsNullOrEmpty(strDueOn))
            {
                objAssignmentDetail.DueOn = dynAssignmentInfo.dueDateString;
            }
            objAssignmentDetail.Response = CreateResponseVO(dynAssignmentInfo);
            objAssignmentDetail.TeacherResponse = CreateTeacherResponseList(dynAssignmentInfo);
            // Score is set only when both the score object and its score field exist; otherwise it
            // keeps its default.
            if (dynAssignmentInfo.assignmentTeacherScoreSO != null && dynAssignmentInfo.assignmentTeacherScoreSO.score != null)
            {
                objAssignmentDetail.Score = dynAssignmentInfo.assignmentTeacherScoreSO.score;
            }
            if (dynAssignmentInfo.assignmentTeacherInfoSO != null)
            {
                objAssignmentDetail.TeacherProfileImagePath = dynAssignmentInfo.assignmentTeacherInfoSO.profileImagePath != null ? dynAssignmentInfo.assignmentTeacherInfoSO.profileImagePath : "";
                objAssignmentDetail.TeacherProfilepictureAdded = dynAssignmentInfo.assignmentTeacherInfoSO.profilepictureAdded != null ? dynAssignmentInfo.assignmentTeacherInfoSO.profilepictureAdded : false;
                objAssignmentDetail.TeacherFirstName = dynAssignmentInfo.assignmentTeacherInfoSO.teacherFirstName != null ? dynAssignmentInfo.assignmentTeacherInfoSO.teacherFirstName : "";
                objAssignmentDetail.TeacherUserName = dynAssignmentInfo.assignmentTeacherInfoSO.teacherUserName != null ? dynAssignmentInfo.assignmentTeacherInfoSO.teacherUserName : "";
                // The download is attempted only when the picture is flagged as added and a path
                // was sent.
                if (objAssignmentDetail.TeacherProfilepictureAdded && !string.IsNullOrEmpty(objAssignmentDetail.TeacherProfileImagePath))
                {
                    string strTeacherProfileImageFileName = String.Empty;
                    if (string.IsNullOrEmpty(objAssignmentDetail.TeacherUserName.Trim()))
                    {
                        strTeacherProfileImageFileName = objAssignmentDetail.ID + ".png";
                    }
                    else
                    {
                        strTeacherProfileImageFileName = objAssignmentDetail.TeacherFirstName.Trim() + ".png";
                    }
                    // A name that fails the check, such as one containing a path separator, is
                    // skipped silently, and no download starts.
                    if (IsPlainFileName(strTeacherProfileImageFileName))
                    {
                        string strTeacherProfileImageDownloadPath = Config.TeacherProfileImagePath + strTeacherProfileImageFileName;
                        // Only starts the download. TeacherProfileImagePath keeps the value from
                        // the record, not the local file path.
                        StartAsynchronousDownload(objAssignmentDetail.TeacherProfileImagePath.Trim(), strTeacherProfileImageDownloadPath, objAssignmentDetail.ID);
                    }

                }
                else
                {
                    // The stored path replaces the field only when it is non-empty. Otherwise the
                    // "" set above remains.
                    string strProfileImagePath = DatabaseManager.Instance.FetchTeacherProfileImagePath(objAssignmentDetail.ID);
                    if (!string.IsNullOrEmpty(strProfileImagePath))
                    {
                        objAssignmentDetail.TeacherProfileImagePath = strProfileImagePath;
                    }
                }
            }
            return new AssignmentVM(objAssignmentDetail);
        }

        /// <summary>
        /// Accepts only a single file name component: not empty, not "." or "..", and free of
        /// characters that Path.GetInvalidFileNameChars reports, which include the directory
        /// separators.
        /// </summary>
        private static bool IsPlainFileName(string strFileName)
        {
            return !string.IsNullOrEmpty(strFileName)
                && strFileName != "." && strFileName != ".."
                && strFileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
        #endregion
    }
}
