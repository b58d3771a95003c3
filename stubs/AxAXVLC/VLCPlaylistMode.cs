// Stand-in for AXVLC.VLCPlaylistMode, from the type library of VLC's ActiveX control: how
// addTarget puts an item into the playlist.
namespace AXVLC
{
    public enum VLCPlaylistMode
    {
        VLCPlayListInsert
    }
}
