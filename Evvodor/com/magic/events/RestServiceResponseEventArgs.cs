/*
 * Event data carrying a REST response object and an untyped delegate to call on completion.
 */
using System;

namespace evranex.com.magic.events {
  public class RestServiceResponseEventArgs : EventArgs {
    public object Response { get; set; }
    public Delegate OnCompleteHandler { get; set; }
  }
}
