/// <summary>
/// Three server environments; Live comes first, so it is the default value.
/// </summary>
public enum EPlatform_Server_Environment
{
	Server_Environment_Live,
	Server_Environment_Stage,
	Server_Environment_Test
}
