/*
 * Event data wrapping a synchronized TinCanTransaction, which is fixed at construction because the
 * setter is private.
 */
using System;
using evranex.com.magic.vo;

namespace evranex.com.magic.events {
  public class TransactionSynchronizedEventArgs : EventArgs {
    public TinCanTransaction TransactionInfo { get; private set; }
    public TransactionSynchronizedEventArgs(TinCanTransaction objTincanInfo) {
      TransactionInfo = objTincanInfo;
    }
  }
}
