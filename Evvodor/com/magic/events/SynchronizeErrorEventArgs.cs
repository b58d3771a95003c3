/*
 * Sync error event data: the message text and whether to display a popup.
 */
using System;

namespace evranex.com.magic.events
{
    public class SynchronizeErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
        public bool DisplayPopup { get; set; }
    }
}
