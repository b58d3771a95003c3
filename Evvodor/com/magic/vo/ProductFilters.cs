/*
 * A named filter whose Range is a comma-separated string. The two-argument constructor splits it
 * into ListRange, so "1,2,3" gives three entries and "" gives one empty entry. The default
 * constructor leaves everything empty.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace evranex.com.magic.vo
{
    public class ProductFilters
    {
        public string Name;
        public string Range;
        public List<string> ListRange;

        public ProductFilters()
        {
            Name = string.Empty;
            Range = string.Empty;
            ListRange = new List<string>();
        }

        public ProductFilters(string strName, string strRange)
        {
            Name = strName;
            Range = strRange;
            ListRange = Range.Split(',').ToList();
        }
    }
}
