/*
 * Lists the error domain name and the numeric codes the native service reports, grouped by
 * hundreds: 300s for bad input and registration problems, 200s for display names and 100s for
 * access and server or service state.
 */
using SimpleJSON;

public class NimbleBridge_NexusError
{
    public const string ERROR_DOMAIN = "NexusError";

    /// <summary>
    /// The numbers are written out explicitly, so converting an integer code to this enum maps by
    /// value, not by order; changing a number changes which name a code gets.
    /// </summary>
    public enum Code
      {
        INSUFFICIENT_INFO = 309,   // one or both of DOB and language code was not provided and registration can't be completed yet
        INVALID_PHONE_NUBER = 308, // phone number is not valid
        TOO_MANY_ATTEMPTS = 307,   // too many attempts has been made and we are blocking the request
        SEND_CODE_FAILED = 306,    // sending verification code failed
        USER_UNDERAGE = 305,       // the user is under the minimum age allowed for playing this game
        INVALID_DOB = 304,         // DOB is not valid
        INVALID_EMAIL_FORMAT = 303,// email format is not correct
        INVALID_DATE_FORMAT = 302, // date format is not correct
        INVALID_ARGUMENT = 301,    // the client not any arguments correcly

        DISPLAY_NAME_NOT_ALLOWED = 204, // display name not allowed
        DISPLAY_NAME_TOO_SHORT = 203,   // display name too short
        DISPLAY_NAME_TOO_LONG = 202,    // display name too long
        DISPLAY_NAME_DUPLICATE = 201,   // display name already exists

        ACCESS_DENIED = 103,          // use has no access at all
        INVALID_SERVER_RESPONSE = 102,// the service didn't receive a valid response from server
        INVALID_SERVER_REQUEST = 101, // the service didn't send a valid request to server
        SERVICE_NOT_READY = 100       // service is not ready for servicing requests, the user could be logged out
      }
}
