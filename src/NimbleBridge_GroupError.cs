/// <summary>
/// Defines two error domain strings for group operations: GroupError, with numbered codes from 100
/// to 108, and a separate GroupServerError domain that declares no codes.
/// </summary>
public class NimbleBridge_GroupError
{
    public const string ERROR_DOMAIN = "GroupError";

    public enum Code
    {
        OBSOLETE_GROUP                      = 100,
        NETWORK_SERVICE_NOT_READY           = 101,
        IDENTITY_SERVICE_NOT_READY          = 102,
        ENVIRONMENT_SERVICE_NOT_READY       = 103,
        ENVIRONMENT_CONFIGURATION_MISSING   = 104,
        UNEXPECTED_SERVER_RESPONSE_STRUCTURE= 105,
        JSON_PARSE_ERROR                    = 106,
        ROLE_DOESNT_EXIST                   = 107,
        GROUP_DOESNT_EXIST                  = 108,
    }
}

public class NimbleBridge_GroupServerError
{
    public const string ERROR_DOMAIN = "GroupServerError";
}
