// Stand-in for WMPLib.IWMPMedia, a media item of Windows Media Player.
namespace WMPLib
{
    public interface IWMPMedia
    {
        /// <summary>
        /// The length as "mm:ss", minutes and seconds of two digits each.
        /// </summary>
        string durationString { get; }
    }
}
