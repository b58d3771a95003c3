/*
 * Resource kinds: AUDIO is 1, and the rest increment implicitly up to DOCUMENT at 5.
 */
namespace evranex.com.magic.enums
{
    public enum ProductResourceType
    {
        AUDIO = 1,
        VIDEO,
        IMAGE,
        LINK,
        DOCUMENT
    }
}
