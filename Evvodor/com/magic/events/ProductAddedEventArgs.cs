using System;
using evranex.com.magic.vo;
namespace evranex.com.magic.events
{
    /// <summary>
    /// Raised with the product that was added, carried in Data.
    /// </summary>
    public class ProductAddedEventArgs :System.EventArgs
    {
        public Product Data { get; set; }

        /// <summary>
        /// Set by ServiceManager.DispatchProductAdded when the product comes from a new directory.
        /// </summary>
        public bool UpdatingFromNewDirectory { get; set; }
    }
}
