// Stands in for the native SDK's network component: the network is connected, over wifi.
public class NimbleBridge_Network
{
    private const int StatusConnected = 3;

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
        return StatusConnected;
    }

    public bool IsNetworkWifi()
    {
        return true;
    }
}
