/*
 * Event data for an assignment submit result: a status string plus an untyped object.
 */
using System;

namespace evranex.com.magic.events
{
    public class AssignmentSubmitStatus : EventArgs
    {
        public string strStatus;
        public object objStatus;
    }
}
