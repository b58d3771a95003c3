// Stand-in for GeckoFx's GeckoLoadFlags, the load options of GeckoWebBrowser.Navigate.
namespace Gecko
{
    public enum GeckoLoadFlags
    {
        None = 0
    }
}
