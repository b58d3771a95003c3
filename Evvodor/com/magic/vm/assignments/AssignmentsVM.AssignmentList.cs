/*
 * Turns a dynamic server response into assignment view models and then finishes the load on the
 * WPF UI thread. Detail entries become AssignmentVM objects, each subscribed to
 * OnAssignmentSelected. A dispatcher callback stops the detail thread, applies queued teacher
 * image paths, calls UpdateDatabase, and sets the empty-list message. Shared state is the
 * _lstPendingTeacherImagePaths and _objAssignments fields, the message and loading properties, and
 * the HeaderPanelVM singleton.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using evranex.com.magic.config;
using System.Windows;
using evranex.com.magic.vm;
using System.Windows.Controls;
using evranex.com.magic.vo;
using evranex.Properties;
using evranex.com.magic.interfaces;

namespace evranex.com.magic.vm.assignments
{
    public partial class AssignmentsVM : MvvmFoundation.Wpf.ObservableObject, IActionableObject
    {
        /// <summary>
        /// Runs off the UI thread and does the model work first. Only the dispatcher delegate
        /// touches bindable properties.
        /// </summary>
        void ProcessAssignmentList(dynamic dynObj, bool bAssignmentWithUnsynchronizedProduct, System.Threading.Thread thrdProcessDetails)
        {
            dynamic objAssignmentDetailVOList = dynObj.assignmentDetailVOList;

            List<AssignmentVM> objAssignments = new List<AssignmentVM>();
            AssignmentVM objAssignment;

            // A lone detail object rather than a collection gives a null Count here, so it is
            // handled as a single assignment.
            if (objAssignmentDetailVOList.Count == null)
            {
                objAssignment = this.CreateAssignment(objAssignmentDetailVOList);

                if (objAssignment != null)
                {
                    objAssignment.AssignmentSelected += new EventHandler(OnAssignmentSelected);
                    objAssignments.Add(objAssignment);
                }
                else
                {
                    // CreateAssignment returned null for this entry, so it is left out of the list
                    // and the flag is raised.
                    bAssignmentWithUnsynchronizedProduct = true;
                }
            }
            else
            {
                for (int i = 0; i < objAssignmentDetailVOList.Count; i++)
                {
                    objAssignment = this.CreateAssignment(objAssignmentDetailVOList[i]);

                    if (objAssignment != null)
                    {
                        objAssignment.AssignmentSelected += new EventHandler(OnAssignmentSelected);
                        objAssignments.Add(objAssignment);
                    }
                    else
                    {
                        bAssignmentWithUnsynchronizedProduct = true;
                    }
                }
            }

            try
            {
                // Invoke blocks this thread until the delegate finishes on the UI thread.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(delegate()
                    {
                        try
                        {
                            // The detail thread is stopped before the list is applied.
                            thrdProcessDetails.Abort();

                            AssignmentVM objFound;

                            // Queued image paths are matched by integer-converted ID. Keys with no
                            // matching assignment are ignored.
                            for (int i = 0; i < _lstPendingTeacherImagePaths.Count; i++)
                            {
                                objFound = objAssignments.Find(objTemp => (Convert.ToInt32(objTemp.ID) == Convert.ToInt32(_lstPendingTeacherImagePaths[i].Key)));

                                if (objFound != null)
                                {
                                    objFound.TeacherProfileImagePath = _lstPendingTeacherImagePaths[i].Value;
                                }
                            }

                            // Image paths are applied before this call, so the list passed in
                            // already carries them.
                            UpdateDatabase(objAssignments);

                            if (bAssignmentWithUnsynchronizedProduct == true)
                            {
                                // no cross thread violation
                                HeaderPanelVM.Instance.SyncFlag = false;
                                ShowLoadingAnimation = false;
                            }

                            // This checks the field _objAssignments, not the local list built
                            // above.
                            if (_objAssignments.Count == 0)
                            {
                                Message = evranex.Properties.Resources.NO_ASSIGNMENTS;
                                MessageVisible = true;
                            }
                            else
                            {
                                Message = string.Empty;
                                MessageVisible = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            evranex.com.utils.HandleException.ExceptionLogging(Config.LogFile, "AssignmentsVM.cs " + ex.Message, ex.StackTrace, Config.WriteLog);
                        }

                        // no cross thread violation
                        HeaderPanelVM.Instance.SyncFlag = false;
                        ShowLoadingAnimation = false;
                    }));
            }
            catch { }
        }
    }
}
