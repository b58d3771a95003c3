/*
 * Builds an AssignmentAttachment from dynamic attachment data, returning null when its file URL
 * cannot be parsed.
 */
using System;

using MvvmFoundation.Wpf;

using evranex.com.magic.interfaces;
using evranex.com.magic.vo;

namespace evranex.com.magic.vm.assignments
{
    public partial class AssignmentsVM : ObservableObject, IActionableObject
    {

        private AssignmentAttachment CreateAttachment(string strAssignmentID, dynamic objAttachmentInfo)
        {
            AssignmentAttachment attachment = new AssignmentAttachment();

            try
            {
                // The Uri is built only as a check: a relative or malformed URL, or a missing
                // fileUrl member, throws.
                new Uri(objAttachmentInfo.fileUrl.ToString());
                attachment.URL = (objAttachmentInfo.fileUrl);
                attachment.IsDirty = false;

                return attachment;
            }
            catch (System.Exception)
            {
            }

            // Reached only after a swallowed exception, so callers must handle null.
            return null;
        }
        
    }
}
