/*
 * Subject areas numbered 1 to 7, ending with BLANK.
 */
namespace evranex.com.magic.enums
{
    public enum SubjectType
    {
        LANGUAGE_ARTS = 1,
        MATH =2,
        SCIENCE = 3,
        GENERAL_STUDIES = 4,
        SOCIAL_STUDIES = 5,
        HEALTH_SPORTS = 6,
        BLANK = 7
    }
}
