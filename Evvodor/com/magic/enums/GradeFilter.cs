/*
 * Grade-level filters: PREK through TWELVE map to 1 to 14 in order, with OTHERS set apart at -5.
 */
namespace evranex.com.magic.enums
{
    public enum GradeFilter
    {
        OTHERS = -5,
        PREK = 1,
        K = 2,
        ONE = 3,
        TWO = 4,
        THREE = 5,
        FOUR = 6,
        FIVE = 7,
        SIX = 8,
        SEVEN = 9,
        EIGHT = 10,
        NINE = 11,
        TEN = 12,
        ELEVEN = 13,
        TWELVE = 14
    }
}
