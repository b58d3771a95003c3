// Stand-in for GeckoFx's event arguments in the Gecko namespace: DOM events, a page opening a
// new window, and script errors.
using System;
using System.ComponentModel;

namespace Gecko
{
    public class DomEventArgs : EventArgs
    {
    }

    public class DomMouseEventArgs : DomEventArgs
    {
    }

    public class GeckoCreateWindow2EventArgs : CancelEventArgs
    {
        public GeckoCreateWindow2EventArgs(string strUri)
        {
            Uri = strUri;
        }

        public string Uri { get; private set; }
    }

    public class JavascriptErrorEventArgs : EventArgs
    {
        public JavascriptErrorEventArgs(int intLine, string strMessage)
        {
            Line = intLine;
            Message = strMessage;
        }

        public int Line { get; private set; }

        public string Message { get; private set; }
    }
}
