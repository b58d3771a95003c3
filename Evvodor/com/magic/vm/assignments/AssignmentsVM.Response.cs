/*
 * Builds an AssignmentResponse value object from a dynamically typed assignment record by reading
 * its nested assignmentResponseSO. Status, assignment id, response text and timestamp are copied
 * across, and a submitted date string is added only when the status matches "submitted".
 * Attachments are turned into AssignmentAttachment objects through CreateAttachment, whether the
 * record holds one attachment or a list of them.
 */
using System;
using System.Linq;
using FocusVMLib;
using System.Data.Linq;
using MvvmFoundation.Wpf;
using System.Windows.Automation;

using csecure;
using evranex.com.magic.vo;
using System.Windows.Threading;
using System.Windows;
using System.Security.Cryptography;

using System.Data.SqlClient;
using Microsoft.Win32;
using evranex.com.magic.interfaces;

using System.IO.Packaging;
using System.Security;
using System.Xml.Serialization;
using TinCanAPILibrary;

using Newtonsoft.Json;
using NAudio.Wave;

namespace evranex.com.magic.vm.assignments
{
    public partial class AssignmentsVM : ObservableObject, IActionableObject
    {
        // create a AssignmentResponse from a dynamic AssignmentInfo object   
        private evranex.com.magic.vo.AssignmentResponse CreateResponseVO(dynamic dynAssignmentInfo)
        {
            evranex.com.magic.vo.AssignmentResponse assignmentResponseVO = new evranex.com.magic.vo.AssignmentResponse();

            // Temp patch in for bad data in DB that we are migrating
            if (dynAssignmentInfo.assignmentResponseSO != null)
            {
                assignmentResponseVO.Status = dynAssignmentInfo.assignmentResponseSO.status;
                assignmentResponseVO.AssignmentID = dynAssignmentInfo.assignmentResponseSO.assignmentId;
                assignmentResponseVO.ResponseText = dynAssignmentInfo.assignmentResponseSO.responseText;
                // The same timestamp feeds both ModifiedDate and, for submitted responses,
                // SubmittedDate.
                assignmentResponseVO.ModifiedDate = dynAssignmentInfo.assignmentResponseSO.timeStampData;

                if(assignmentResponseVO.Status == "submitted".ToLower())
                {
                     // Assigning the dynamic value to a DateTime is resolved at run time, so a
                     // timestamp of another type throws here instead of failing to compile.
                     DateTime dtSubmitted = dynAssignmentInfo.assignmentResponseSO.timeStampData;
                     // The format gives two-digit month, two-digit day and four-digit year, joined
                     // by hyphens.
                     assignmentResponseVO.SubmittedDate = dtSubmitted.ToString("MM-dd-yyyy");
                }

                // if the user has some atachments... then add them as well
                dynamic attachmentList = dynAssignmentInfo.assignmentResponseSO.attachemtSOList;

                if (attachmentList != null)
                {
                    // A null Count is taken to mean a single attachment object rather than a
                    // collection, so it is passed to CreateAttachment directly.
                    if (attachmentList.Count == null)
                    {
                        // Attachments are keyed by the outer record's assignmentId converted to a
                        // string, and a null result from CreateAttachment is simply not added.
                        AssignmentAttachment objAttachment = CreateAttachment(dynAssignmentInfo.assignmentId.ToString(), attachmentList);
                        if (objAttachment != null)
                        {
                            assignmentResponseVO.Attachments.Add(objAttachment);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < attachmentList.Count; i++)
                        {
                            AssignmentAttachment objAttachment = CreateAttachment(dynAssignmentInfo.assignmentId.ToString(), attachmentList[i]);
                            if (objAttachment != null)
                            {
                                assignmentResponseVO.Attachments.Add(objAttachment);
                            }
                        }
                    }
                }
            }
            // If assignmentResponseSO is null, the new object is returned without any fields set
            // here.
            return assignmentResponseVO;
        }

    }
    
}
