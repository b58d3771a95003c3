// Stand-in for GeckoFx's GeckoWebBrowser, a Windows Forms control that embeds the Gecko engine.
// It renders nothing: Navigate only raises the navigation events so the program's handlers run.
using System;
using System.Windows.Forms;
using Gecko.Events;
using Gecko.IO;

namespace Gecko
{
    public class GeckoWebBrowser : Control
    {
        private Uri _objUrl = new Uri("about:blank");
        private GeckoDocument _objDocument = new GeckoDocument("uninitialized");
        private readonly GeckoWebBrowserFocus _objWebBrowserFocus = new GeckoWebBrowserFocus();
        private readonly GeckoSessionHistory _objHistory = new GeckoSessionHistory();

        public event EventHandler<DomEventArgs> Load;
        public event EventHandler<GeckoNavigatingEventArgs> Navigating;
        public event EventHandler<GeckoNavigatedEventArgs> Navigated;
        public event EventHandler<GeckoDocumentCompletedEventArgs> DocumentCompleted;

        // Raised only by the engine (a click in the page, a page opening a window, load progress,
        // a failed load), so never by the stand-in.
#pragma warning disable 67
        public event EventHandler<DomMouseEventArgs> DomClick;
        public event EventHandler<GeckoCreateWindow2EventArgs> CreateWindow2;
        public event EventHandler<GeckoProgressEventArgs> ProgressChanged;
        public event EventHandler<GeckoNavigationErrorEventArgs> NavigationError;
#pragma warning restore 67

        public bool NoDefaultContextMenu { get; set; }

        public bool UseHttpActivityObserver { get; set; }

        public Uri Url
        {
            get { return _objUrl; }
        }

        public GeckoDocument Document
        {
            get { return _objDocument; }
        }

        public GeckoDomDocument DomDocument
        {
            get { return _objDocument; }
        }

        public GeckoWebBrowserFocus WebBrowserFocus
        {
            get { return _objWebBrowserFocus; }
        }

        public GeckoSessionHistory History
        {
            get { return _objHistory; }
        }

        public void Navigate(string strUrl)
        {
            Navigate(strUrl, GeckoLoadFlags.None, null, null, null);
        }

        /// <summary>
        /// Raises Navigating at once; unless a handler cancels, the new empty document is loaded and
        /// Navigated, Load and DocumentCompleted follow, posted to the UI thread when the control
        /// has a window (as the engine reports them later), else at once. A string that is no
        /// absolute URI is ignored. Referrer, post data and headers go nowhere.
        /// </summary>
        public void Navigate(string strUrl, GeckoLoadFlags enumLoadFlags, string strReferrer, MimeInputStream objPostData, MimeInputStream objHeaders)
        {
            Uri objUri;
            if (!Uri.TryCreate(strUrl, UriKind.Absolute, out objUri))
            {
                return;
            }

            GeckoNavigatingEventArgs objNavigatingArgs = new GeckoNavigatingEventArgs(objUri);
            EventHandler<GeckoNavigatingEventArgs> objNavigating = Navigating;
            if (objNavigating != null)
            {
                objNavigating(this, objNavigatingArgs);
            }
            if (objNavigatingArgs.Cancel)
            {
                return;
            }

            Action objComplete = () => CompleteNavigation(objUri);
            if (IsHandleCreated)
            {
                BeginInvoke(objComplete);
            }
            else
            {
                objComplete();
            }
        }

        private void CompleteNavigation(Uri objUri)
        {
            _objUrl = objUri;
            _objDocument = new GeckoDocument("complete");

            EventHandler<GeckoNavigatedEventArgs> objNavigated = Navigated;
            if (objNavigated != null)
            {
                objNavigated(this, new GeckoNavigatedEventArgs(objUri));
            }
            EventHandler<DomEventArgs> objLoad = Load;
            if (objLoad != null)
            {
                objLoad(this, new DomEventArgs());
            }
            EventHandler<GeckoDocumentCompletedEventArgs> objDocumentCompleted = DocumentCompleted;
            if (objDocumentCompleted != null)
            {
                objDocumentCompleted(this, new GeckoDocumentCompletedEventArgs(objUri));
            }
        }

        /// <summary>
        /// The page would call the listener with its data through a DOM message event of this
        /// type. The stand-in shows no page, so no message ever comes.
        /// </summary>
        public void AddMessageEventListener(string strEventName, Action<string> objAction)
        {
        }
    }

    /// <summary>
    /// Stand-in for the browser's focus object: gives focus to, and takes it from, the page.
    /// </summary>
    public class GeckoWebBrowserFocus
    {
        public void Activate()
        {
        }

        public void Deactivate()
        {
        }
    }

    /// <summary>
    /// Stand-in for the browser's session history.
    /// </summary>
    public class GeckoSessionHistory
    {
        public void Clear()
        {
        }
    }
}
