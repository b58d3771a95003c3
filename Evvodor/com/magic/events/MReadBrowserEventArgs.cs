/*
 * Event data whose CloseBrowser flag defaults to false until a handler sets it.
 */
using System;

namespace evranex.com.magic.events
{
    public class MReadBrowserEventArgs : EventArgs
    {
        public Boolean CloseBrowser = false;
    }
}
