/*
 * Language choices: US English is 1 and French is 2.
 */
namespace evranex.com.magic.enums
{
    public enum Languages
    {
        EnglishUS = 1,
        French = 2
    }
}
