// Stand-in for AxAXVLC.AxVLCPlugin, the Windows Forms wrapper of VLC's ActiveX control.
// It hosts no player: the playlist calls and play/stop do nothing.
using System.Windows.Forms;

namespace AxAXVLC
{
    public class AxVLCPlugin : Control
    {
        public void addTarget(string strUri, object objOptions, AXVLC.VLCPlaylistMode enumMode, int intPosition)
        {
        }

        public void play()
        {
        }

        public void stop()
        {
        }

        public void playlistClear()
        {
        }
    }
}
