using System;

namespace evranex.com.magic.events
{
    /// <summary>
    /// Event data pairing an integer index with an untyped filter payload.
    /// </summary>
    public class FilterInfoEventArgs : EventArgs
    {
        public int iIndex;
        public object objDynamic;
    }
}
