/*
 * Event data reporting whether a forced save actually had data to save.
 */
using System;

namespace evranex.com.magic.events {
  public class DataSavedForceFullyEventArgs : EventArgs {
    public bool DataSavingWasRequired { get; set; }
  }
}
