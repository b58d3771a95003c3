/*
 * Event data carrying the number of purchased products that were found.
 */
using System;

namespace evranex.com.magic.events
{
    public class PurchasedProductsEventArgs : EventArgs
    {
        public int Count { get; set; }
    }
}
