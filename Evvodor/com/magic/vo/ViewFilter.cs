/*
 * Plain data for one filter option: its display name, selection, visibility and an enum of any
 * type.
 */
using System;

namespace evranex.com.magic.vo
{
    public class ViewFilter
    {
        public string Name { get; set; }
        public bool Selected { get; set; }
        public Enum Type { get; set; }
        public bool Visibility { get; set; }
    }
}
