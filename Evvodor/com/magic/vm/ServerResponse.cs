using evranex.com.magic.constants;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// Reply codes of the authentication and account services (getToken, validate token, external links,
    /// forgot password), compared with the reply's code.
    /// </summary>
    public enum ServerResponse
    {
        Success = 200,
        InvalidUser = 3001,
        AccountInactive = 3002,
        InvalidUserName = 3003,
        InvalidPassword = 3004,
        COPPA = 3006,
        BadAuth = 3007,
        ForgetPasswordUserNameEmailIdIncorrect = 3008,
        PasswordSaveFailed = 3009,

        // Not a server code: the message Errors.GetMessage shows when the exchange failed (shown as COD500).
        CommunicationError = Errors.ERROR_500
    }
}
