/*
 * Plain data holder for a transaction's ID, data and additional info, all strings, with no logic.
 */
using System;

namespace evranex.com.magic.vo
{
    public class TinCanTransaction
    {
        public String ID { get; set; }
        public String Data { get; set; }
        public String AdditionalInfo { get; set; }
    }
}
