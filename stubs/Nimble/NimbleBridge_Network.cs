// Stands in for the native SDK's network component: the network is connected, over wifi, unless GAME_OFFLINE=1 (no connection) or a test sets Status.
public class NimbleBridge_Network
{
    private const int StatusNone = 1;
    private const int StatusConnected = 3;

    /// <summary>
    /// The device's network status: none with the setting GAME_OFFLINE=1 (a test may set it).
    /// </summary>
    public static int Status = System.Environment.GetEnvironmentVariable("GAME_OFFLINE") == "1" ? StatusNone : StatusConnected;

    private NimbleBridge_Network()
    {
    }

    public static NimbleBridge_Network GetComponent()
    {
        return new NimbleBridge_Network();
    }

    /// <summary>
    /// 0 unknown, 1 none, 2 dead, above that connected.
    /// </summary>
    public int GetNetworkStatus()
    {
        return Status;
    }

    public bool IsNetworkWifi()
    {
        return true;
    }
}
