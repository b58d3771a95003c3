// Stand-in for GeckoFx's DOM node and element wrappers: a node keeps its text and its children,
// an element its tag name. Nothing is rendered and no script runs.
using System.Collections.Generic;

namespace Gecko
{
    public class GeckoNode
    {
        private readonly List<GeckoNode> _lstChildNodes = new List<GeckoNode>();

        public string TextContent { get; set; }

        internal List<GeckoNode> ChildNodes
        {
            get { return _lstChildNodes; }
        }

        public GeckoNode AppendChild(GeckoNode objChild)
        {
            _lstChildNodes.Add(objChild);
            return objChild;
        }

        public GeckoNode RemoveChild(GeckoNode objChild)
        {
            _lstChildNodes.Remove(objChild);
            return objChild;
        }
    }

    public class GeckoElement : GeckoNode
    {
        internal GeckoElement(string strTagName)
        {
            TagName = strTagName;
        }

        public string TagName { get; private set; }
    }
}
