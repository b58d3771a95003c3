/*
 * Value kinds 1 to 6; unlike JSPropertyType, OBJECT is 5 here, not 4.
 */
namespace evranex.com.magic.enums
{
    public enum PropertyType
    {
        STRING = 1,
        INT = 2,
        BOOL = 3,
        VISIBILITY = 4,
        OBJECT = 5,
        DOUBLE = 6
    }
}
