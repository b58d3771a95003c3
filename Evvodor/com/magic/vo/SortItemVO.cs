/*
 * One sort choice: a display name, a selection flag, and its SortType.
 */
using System;
using evranex.com.magic;
using evranex.com.magic.enums;

namespace evranex.com.magic.vo
{
    public class SortItemVO
    {
        public string Name { get; set; }
        public bool Selected { get; set; }
        public SortType Type { get; set; }
    }
}
