using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace evranex.com.magic.view {
    public class ExtendedScrollViewer : ScrollViewer
    {
        public bool EnableScrolling { get; set; }

        public ExtendedScrollViewer()
        {
            EnableScrolling = true;
            PreviewMouseWheel += ExtendedScrollViewer_PreviewMouseWheel;
            Unloaded += ExtendedScrollViewer_Unloaded;
            PreviewKeyDown+=ExtendedScrollViewer_PreviewKeyDown;
        }

        void ExtendedScrollViewer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the preview event handled keeps keys from reaching the scroll viewer, so
            // keyboard scrolling is blocked while EnableScrolling is false.
            e.Handled = !EnableScrolling;
        }

        void ExtendedScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = !EnableScrolling;
        }

        void ExtendedScrollViewer_Unloaded(object sender, EventArgs e)
        {
            EnableScrolling = false;
            // The handlers are attached only in the constructor, so once they are removed here
            // they are not attached again if the control is loaded again.
            Unloaded -= ExtendedScrollViewer_Unloaded;
            PreviewKeyDown -= ExtendedScrollViewer_PreviewKeyDown;
            PreviewMouseWheel -= ExtendedScrollViewer_PreviewMouseWheel;
        }
    }
}
