// Stand-in for the TinCan library's StatementVerb: the verb of a statement,
// written as {"id": ..., "display": {"en-US": ...}}.
using System;

namespace RusticiSoftware.TinCanAPILibrary.Model
{
    public class StatementVerb
    {
        public StatementVerb(Uri objId, string strLanguage, string strDisplay)
        {
            Id = objId;
            Display = new LanguageMap();
            Display.Add(strLanguage, strDisplay);
        }

        public Uri Id { get; private set; }

        public LanguageMap Display { get; private set; }
    }
}
