// Stand-in for the content-security SDK's SecurityType: AES encrypts, NONE passes data through.
namespace csecure.com.security
{
    public enum SecurityType
    {
        AES,
        NONE
    }
}
