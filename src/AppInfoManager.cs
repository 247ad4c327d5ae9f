/*
 * Prompts players to update when the bundle version is below a server-tunable minimum. It compares
 * the two versions numerically, component by component, and shows a localized native alert when
 * the bundle is lower. The alert's callback, OpenAppUpdateURL, opens an update URL that also comes
 * from server tunables.
 */
using System;
using UnityEngine;
using Lanronix;

public class AppInfoManager : MonoBehaviour
{
    private const string KeyAppMinVersion = "appMinVersion_android";
    private const string KeyAppUpdateURL_RestOfWorld = "appUpdateURL_row";
    public string forceUpdateDialogTitle;
    public string forceUpdateDialogText;
    public float suspendedSessionTimeout;

    void Awake()
	{
		SharedManagers.serverTunablesManager.OnTunablesLoaded += CheckAppMinVersion;
	}

    private void CheckAppMinVersion(ServerTunablesManager.TunablesSource source)
    {
        // The default "0" never triggers the alert. Any non-negative first component is at least
        // 0, and a one-component minimum is never longer than the bundle version.
        string strMinVersion = ServerTunablesManager.QueryString(KeyAppMinVersion, "0");

        string[] strMinVersionComponentList = strMinVersion.Split('.');
        int nMinVersionComponentCount = strMinVersionComponentList.Length;


        string strBundleVersion = GetBundleVersion();
        string[] strBundleVersionComponentList = strBundleVersion.Split('.');
        int nBundleVersionComponentCount = strBundleVersionComponentList.Length;

        int nCompareResult = 0;
        // compare version.  e.g. "x.y.z", x == major version, y == minor version, z == patch version
        int nCheckComponentCount = Math.Min(nMinVersionComponentCount, nBundleVersionComponentCount);
        // Stops at the first differing component; for example, bundle "1.2.3" against minimum
        // "1.3" gives -1 at the second component. A non-numeric component parses as 0.
        for (int i = 0; i < nCheckComponentCount; ++i)
        {
            Int64 bundleVersionComponentValue = 0;
            Int64.TryParse(strBundleVersionComponentList[i], out bundleVersionComponentValue);

            Int64 minVersionComponentValue = 0;
            Int64.TryParse(strMinVersionComponentList[i], out minVersionComponentValue);

            if(bundleVersionComponentValue < minVersionComponentValue)
            {
                nCompareResult = -1;
                break;
            }
            else if(bundleVersionComponentValue > minVersionComponentValue)
            {
                nCompareResult = 1;
                break;
            }
        }

        // Check bundle version component count
        // If bundle version "x.y.z" is same with app min version "a.b" then it is fine, e.g. bundle version "1.1.0", app min version "1.1".
        if (0 == nCompareResult &&
            nMinVersionComponentCount <= nBundleVersionComponentCount)
        {
            // bundle version >= app min version, because min version has less component count than bundle version
            nCompareResult = 1;
        }
        else if(0 == nCompareResult)
        {
            // min version has more components than bundle version
            // e.g. bundle version "1.1", app min version "1.1.1" is not compatible

            bool isMinorComponentAreAllZero = true;
            // Reached only when all shared components are equal and the minimum has more of them,
            // so its extra components decide: "1.1" against "1.1.0" passes, while "1.1" against
            // "1.1.1" fails.
            for(int i = nBundleVersionComponentCount; i < nMinVersionComponentCount; ++i)
            {
                Int64 minVersionComponentValue = 0;
                Int64.TryParse(strMinVersionComponentList[i], out minVersionComponentValue);

                if(0 != minVersionComponentValue)
                {
                    isMinorComponentAreAllZero = false;
                    break;
                }
            }
            // major/minor/patch version numbers are same o.r 
            // bundle version is lower but minor components are all zero,  e.g. bundle version "1.1", app min version "1.1.0"
            if(isMinorComponentAreAllZero)
            {
                nCompareResult = 1;
            }
            else
            {
                nCompareResult = -1;
            }
        }

        // Only a strictly lower version prompts; an equal or higher version always ends with
        // nCompareResult at 1.
        if(nCompareResult < 0)
        {
            // The callback is named only by this string and sent to this GameObject, so renaming
            // OpenAppUpdateURL must be matched here.
            NativeAlertHelper.ShowNativeAlert(SharedManagers.localizationManager.GetLocalizedString(forceUpdateDialogTitle, null),
                                              SharedManagers.localizationManager.GetLocalizedString(forceUpdateDialogText, null),
                                              base.gameObject, "OpenAppUpdateURL", string.Empty);
        }
    }

    private void OpenAppUpdateURL(string param)
    {
        // Without the URL tunable the default is null and nothing opens.
        string url = ServerTunablesManager.QueryString(KeyAppUpdateURL_RestOfWorld, null);
        if (!string.IsNullOrEmpty(url))
            Application.OpenURL(url);
    }

    /// <summary>
    /// CheckAppMinVersion compares the minimum against this platform value.
    /// </summary>
    public string GetBundleVersion()
    {
        return Platform.GetBundleVersion();
    }

    void OnApplicationQuit()
    {
    }

    void OnApplicationPause(bool paused)
    {
    }
}
