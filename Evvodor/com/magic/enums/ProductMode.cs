/*
 * Product modes: selection (1), or download and launch (2).
 */
namespace evranex.com.magic.enums
{
    public enum ProductMode
    {
        SELECT = 1,
        DOWNLOAD_AND_LAUNCH = 2
    }
}
