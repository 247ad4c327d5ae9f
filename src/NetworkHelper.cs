/*
 * Decides from NetworkStatus whether the device has a usable connection and, unless told not to,
 * shows a localized native alert when it does not.
 */
using UnityEngine;

public class NetworkHelper
{
    private const string ErrorTitle = "ConnectionErrorTitle";
    private const string ErrorText = "ConnectionErrorNoNetwork";
    private const string SlowConnectionText = "ConnectionErrorSlowNetwork";

    /// <summary>
    /// Only OK_3G and OK_WIFI count as connected, whatever showWarning is. Network_Status_Dead gets
    /// the slow-network text, and any other non-OK status gets the no-network text.
    /// </summary>
    public static bool CheckForActiveNetworkConnection(GameObject gameObject, bool showWarning = true)
    {
        NetworkStatus networkChecker = new NetworkStatus();
        EPlatform_Network_Status networkStatus = networkChecker.GetStatus();
        bool haveConnection = (networkStatus == EPlatform_Network_Status.Network_Status_OK_3G ||
                               networkStatus == EPlatform_Network_Status.Network_Status_OK_WIFI);
								 
		if (showWarning)
        {
            if (networkStatus == EPlatform_Network_Status.Network_Status_Dead)
            {
                NativeAlertHelper.ShowNativeAlert(SharedManagers.localizationManager.GetLocalizedString(ErrorTitle), SharedManagers.localizationManager.GetLocalizedString(SlowConnectionText), gameObject);
            }
            else if (!haveConnection)
            {
                NativeAlertHelper.ShowNativeAlert(SharedManagers.localizationManager.GetLocalizedString(ErrorTitle), SharedManagers.localizationManager.GetLocalizedString(ErrorText), gameObject);
            }
        }

        return haveConnection;
    }
}
