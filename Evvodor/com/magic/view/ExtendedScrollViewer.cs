/*
 * A ScrollViewer whose mouse-wheel and keyboard scrolling can be switched off through
 * EnableScrolling: while the flag is false, the preview handlers mark those input events as
 * handled, so the viewer does not act on them. Unloading sets the flag to false and loading sets
 * it back to true, so the flag resets to true each time the control is loaded.
 */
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
            Loaded += ExtendedScrollViewer_Loaded;
        }

        void ExtendedScrollViewer_Loaded(object sender, EventArgs e)
        {
            EnableScrolling = true;
        }

        void ExtendedScrollViewer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the tunnelling preview event handled also stops KeyDown from being raised
            // along its route, so keys do nothing in the viewer or its content while scrolling is
            // off.
            e.Handled = !EnableScrolling;
        }

        void ExtendedScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = !EnableScrolling;
        }

        void ExtendedScrollViewer_Unloaded(object sender, EventArgs e)
        {
            // The handlers stay attached; the Loaded handler enables scrolling again if the
            // control is loaded again.
            EnableScrolling = false;
        }
    }
}
