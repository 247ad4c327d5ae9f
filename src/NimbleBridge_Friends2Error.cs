/// <summary>
/// Holds the Friends2Error domain string and numeric codes 100 to 107 for friends failures: unready
/// services, missing configuration, HTTP, response structure, JSON and server errors.
/// </summary>
public class NimbleBridge_Friends2Error
{
	public const string ERROR_DOMAIN = "Friends2Error";

	public enum Code
	{
		NETWORK_SERVICE_NOT_READY            = 100,

		IDENTITY_SERVICE_NOT_READY           = 101,

		ENVIRONMENT_SERVICE_NOT_READY        = 102,

		ENVIRONMENT_CONFIGURATION_MISSING    = 103,

		HTTP_ERROR                           = 104,

		UNEXPECTED_SERVER_RESPONSE_STRUCTURE = 105,

		JSON_PARSE_ERROR                     = 106,

		SERVER_RESPONDED_WITH_ERROR          = 107
	}
}
