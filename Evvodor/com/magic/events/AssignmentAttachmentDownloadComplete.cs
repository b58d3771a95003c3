/*
 * Event data carrying the file path of a completed assignment attachment download.
 */
using System;

namespace evranex.com.magic.events
{
    public class AssignmentAttachmentDownloadComplete : EventArgs
    {
        public string DownloadPath;
    }
}
