/*
 * Content update is forced (1), optional (2), or NONE, which is implicitly 3.
 */
namespace evranex.com.magic.enums
{
    public enum ContentUpdateType
    {
        FORCE = 1,
        OPTIONAL = 2,
        NONE
    }
}
