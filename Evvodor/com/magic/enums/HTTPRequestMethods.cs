/*
 * HTTP request verbs, with GET as 0 and POST as 1.
 */
namespace evranex.com.magic.enums
{
    public enum HTTPRequestMethods
    {
        GET = 0,
        POST = 1
    }
}
