/*
 * Outcomes handed to save callbacks; server status text is parsed by name.
 */
namespace Endure
{
    public enum EndureResponseStatus
    {
        Success,
        RequestLimitExceeded,
        AuthenticationError,
        Conflict,
        ServerError
    }
}
