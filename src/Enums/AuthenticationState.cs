/*
 * Lists the stages of an authentication attempt, including error and timeout.
 */
namespace Enums
{
    public enum AuthenticationState
    {
        NotAuthenticated,
        Authenticating,
        Authenticated,
        Error,
        Timeout
    }
}
