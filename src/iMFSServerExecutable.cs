/// <summary>
/// JSON payload asking the server to run the "friends" command.
/// </summary>
public class iMFSServerExecutable
{
	public string[] accounts;
	public string execute = "friends";
}
