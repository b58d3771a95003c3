/*
 * Event data carrying the message text shown on logging out.
 */
using System;

namespace evranex.com.magic.events
{
    public class LogOutEventArgs : EventArgs
    {
        public String Message;
    }
}
