/*
 * Kinds of value: string, int, bool or object, numbered 1 to 4.
 */
namespace evranex.com.magic.enums
{
    public enum JSPropertyType
    {
        STRING = 1,
        INT = 2,
        BOOL = 3,
        OBJECT = 4
    }
}
