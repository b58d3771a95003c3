/*
 * Event data naming a book to open: its id, title, type, key and reader theme, and whether to read
 * session data.
 */
using System;

namespace evranex.com.magic.events
{
    public class LaunchBookEventArgs : EventArgs
    {
        public string ID;
        public string Title;
        public string Type;
        public string Key;
        public bool ReadSessionData;
        public string strReaderThemeID;
    }
}
