/// <summary>
/// Converts Nimble's numeric network status to EPlatform_Network_Status. Any value above 2 becomes
/// OK_WIFI or OK_3G depending on IsNetworkWifi, and values up to 2 pass through unchanged.
/// </summary>
public class NetworkStatus
{
    public NetworkStatus() 
    {
    }

    public EPlatform_Network_Status GetStatus()
    {
        NimbleBridge_Network nimbleNetwork = NimbleBridge_Network.GetComponent();
        EPlatform_Network_Status status = (EPlatform_Network_Status)nimbleNetwork.GetNetworkStatus();

        if ((int)status > 2)
        {
            bool isWifi = nimbleNetwork.IsNetworkWifi();

            if (isWifi)
            {
                return EPlatform_Network_Status.Network_Status_OK_WIFI;
            }
            else
            {
                return EPlatform_Network_Status.Network_Status_OK_3G;
            }
        }


		return status;
    }
}
