// Stand-in for GeckoFx's document wrappers (DomDocument and Document of GeckoWebBrowser): an empty
// page holding only a head element, where elements can be created and found by tag name.
using System;
using System.Collections.Generic;

namespace Gecko
{
    public class GeckoDomDocument : GeckoNode
    {
        internal GeckoDomDocument(string strReadyState)
        {
            ReadyState = strReadyState;
        }

        public string ReadyState { get; private set; }
    }

    public class GeckoDocument : GeckoDomDocument
    {
        internal GeckoDocument(string strReadyState)
            : base(strReadyState)
        {
            // This stub's page holds only this head, placed directly under the document; a parsed
            // HTML document nests head and body inside an html element.
            AppendChild(new GeckoElement("head"));
        }

        public GeckoElement CreateElement(string strTagName)
        {
            return new GeckoElement(strTagName);
        }

        public IEnumerable<GeckoElement> GetElementsByTagName(string strTagName)
        {
            List<GeckoElement> lstElements = new List<GeckoElement>();
            AddElementsByTagName(this, strTagName, lstElements);
            return lstElements;
        }

        private static void AddElementsByTagName(GeckoNode objNode, string strTagName, List<GeckoElement> lstElements)
        {
            foreach (GeckoNode objChild in objNode.ChildNodes)
            {
                GeckoElement objElement = objChild as GeckoElement;
                if (objElement != null && string.Equals(objElement.TagName, strTagName, StringComparison.OrdinalIgnoreCase))
                {
                    lstElements.Add(objElement);
                }
                AddElementsByTagName(objChild, strTagName, lstElements);
            }
        }
    }
}
