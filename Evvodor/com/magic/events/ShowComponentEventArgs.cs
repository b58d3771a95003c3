/*
 * Event data naming which Component to show, through its Type property.
 */
using System;
using evranex.com.magic.enums;
namespace evranex.com.magic.events
{
    public class ShowComponentEventArgs : EventArgs
    {
        public Component Type { get; set; }
    }
}
