/*
 * Two filter values for downloaded (1) or not-yet-downloaded (2) items.
 */
namespace evranex.com.magic.enums
{
    public enum DownloadFilter
    {
        DOWNLOADED = 1,
        UNDOWNLOADED = 2
    }
}
