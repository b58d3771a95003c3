/*
 * Event data carrying the number of products received from product info.
 */
using System;

namespace evranex.com.magic.events {
  public class ProductInfoReceivedEventArgs : EventArgs {
    public int ProductsCount { get; set; }
  }
}
