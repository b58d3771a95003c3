/*
 * Records one saved item of user data for a product page. Every field, including IsDirty and the
 * dates, is plain text, so flags and times must be parsed by whoever reads them.
 */
using System;
using evranex.com.magic.enums;
using System.Windows;

namespace evranex.com.magic.vo
{
    public class ProductData
    {
        public string TransactionID { get; set; }
        public string LoginID { get; set; }
        public string ProductID { get; set; }
        public string PageNum { get; set; }
        public string DataType { get; set; }
        public string Data { get; set; }
        public string CreatedData { get; set; }
        public string LastModifiedDate { get; set; }
        public string Action { get; set; }
        public string IsDirty { get; set; }
        public string ResponseFunction { get; set; }
    }
}
