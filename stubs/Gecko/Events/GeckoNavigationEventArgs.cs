// Stand-in for GeckoFx's navigation event arguments (namespace Gecko.Events).
using System;
using System.ComponentModel;

namespace Gecko.Events
{
    public class GeckoNavigatingEventArgs : CancelEventArgs
    {
        public GeckoNavigatingEventArgs(Uri objUri)
        {
            Uri = objUri;
        }

        public Uri Uri { get; private set; }
    }

    public class GeckoNavigatedEventArgs : EventArgs
    {
        public GeckoNavigatedEventArgs(Uri objUri)
        {
            Uri = objUri;
        }

        public Uri Uri { get; private set; }
    }

    public class GeckoDocumentCompletedEventArgs : EventArgs
    {
        public GeckoDocumentCompletedEventArgs(Uri objUri)
        {
            Uri = objUri;
        }

        public Uri Uri { get; private set; }
    }

    /// <summary>
    /// Empty in this stub, whereas GeckoFx's progress arguments carry current and maximum progress.
    /// </summary>
    public class GeckoProgressEventArgs : EventArgs
    {
    }

    public class GeckoNavigationErrorEventArgs : EventArgs
    {
        public GeckoNavigationErrorEventArgs(string strUri)
        {
            Uri = strUri;
        }

        public string Uri { get; private set; }
    }
}
