/*
 * Per-download state: the source Uri, the target path, extra info, the total and received byte
 * counts, the last percentage reached, and a DispatcherTimer paired with its timeout handler.
 */
using System;
using System.IO;
using System.Windows.Threading;

namespace evranex.com.magic.vo
{
    public class DownloadParams
    {
        public Uri Uri { get; set; }
        public string Path { get; set; }
        public string ExtraInfo { get; set; }
        public int LastPercentage { get; set; }
        public long TotalByte { get; set; }
        public long ReceivedByte { get; set; }
        public DispatcherTimer Timeout { get; set; }
        public EventHandler TimeoutHandler { get; set; }
    }
}
