/*
 * Navigation event data made of two settable strings, a source and a data payload.
 */
using System;
using evranex.com.magic.enums;

namespace evranex.com.magic.events
{
   public class NavigationInfoEventArgs:EventArgs
    {

       public string Source { get; set; }

       public string Data { get; set; }
      }
    }
