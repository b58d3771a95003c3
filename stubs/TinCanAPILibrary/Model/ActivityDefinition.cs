// Stand-in for the TinCan library's ActivityDefinition: the definition of the statement's object,
// written as {"type": ..., "name": {...}, "extensions": {<uri>: <value>, ...}}.
using System;
using System.Collections.Generic;

namespace RusticiSoftware.TinCanAPILibrary.Model
{
    public class ActivityDefinition
    {
        public Uri Type { get; set; }

        public LanguageMap Name { get; set; }

        public Dictionary<Uri, object> Extensions { get; set; }
    }
}
