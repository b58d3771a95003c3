/*
 * Sort orders held in SortItemVO.Type: product order, title, recent, lexile.
 */
using evranex.com.magic.enums;
using evranex.com.magic;

namespace evranex.com.magic.enums
{
    public enum SortType
    {
        PRODUCT_ORDER = 1,
        TITLE = 2,
        RECENT = 3,
        LEXILE = 4
    }
}
