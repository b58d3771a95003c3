/*
 * Event data carrying product resource text and its response function.
 */
using System;

namespace evranex.com.magic.events
{
    public class ProductResourceEventArgs : EventArgs
    {
        public string Data;
        public string ResponseFunction;
    }
}
