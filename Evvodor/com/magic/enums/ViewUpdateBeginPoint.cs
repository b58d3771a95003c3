/*
 * Points from which a view update can begin, numbered 1 to 3 implicitly.
 */
namespace evranex.com.magic.enums
{
    public enum ViewUpdateBeginPoint
    {
        COLELCTIONS = 1,
        VIEW_FILTER,
        SORTING
    }
}
