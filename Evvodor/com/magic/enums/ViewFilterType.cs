/*
 * View filters numbered 1 to 3: all products, pending downloads, downloaded products.
 */
using evranex.com.magic.enums;
using evranex.com.magic;

namespace evranex.com.magic.enums
{
    public enum ViewFilterType
    {
        ALL_PRODUCTS = 1,
        PENDING_DOWNLOADS = 2,
        DOWNLOADED_PRODUCTS = 3
    }
}
