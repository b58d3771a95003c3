/*
 * Product kinds with explicit values 1 to 8, from BOOK through EXT_RESOURCE.
 */
namespace evranex.com.magic.enums
{
    public enum ProductType
    {
        BOOK = 1,
        GAME = 2,
        AUDIO = 3, //assumption
        VIDEO = 4, //assumption
        SIMULATION = 5,// assumption
        PDF = 6,
        SCORM = 7,
        EXT_RESOURCE=8
    }
}
