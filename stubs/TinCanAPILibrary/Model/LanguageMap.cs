// Stand-in for the TinCan library's LanguageMap: language code to text,
// written as {"en-US": ...}.
using System.Collections.Generic;

namespace RusticiSoftware.TinCanAPILibrary.Model
{
    public class LanguageMap : Dictionary<string, string>
    {
    }
}
