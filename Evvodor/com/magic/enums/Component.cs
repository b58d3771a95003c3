/*
 * Identifies which view to show; ShowComponentEventArgs carries one in its Type property.
 */
namespace evranex.com.magic.enums
{
    public enum Component
    {
        SHELF,
        WEB,
        PDF,

        VIDEO,

        ASSIGNMENT_VIEW,

        STANDARD_READER,

        MREAD_READER
    }
}
