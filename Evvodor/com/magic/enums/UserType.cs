/*
 * User roles; Errors.GetMessage chooses its wording by LEARNER, TEACHER, or any other role.
 */
namespace evranex.com.magic.enums
{
    public enum UserType
    {
        LEARNER = 1,
        TEACHER = 2,
        PUBLISHER = 3,
        AUTHOR = 4,
        SCHOOL_ADMIN = 5,
        ANONYMOUS = 6
    }
}
