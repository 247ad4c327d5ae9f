// Stands in for the native SDK's network component: the network is connected, over wifi, unless a test sets Status.
public class NimbleBridge_Network
{
    private const int StatusConnected = 3;

    /// <summary>
    /// The device's network status (a test may set it).
    /// </summary>
    public static int Status = StatusConnected;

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
