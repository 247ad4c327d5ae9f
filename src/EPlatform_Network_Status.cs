/// <summary>
/// The values up to Dead match the native network status numbers; NetworkStatus turns every higher
/// native value into OK_3G or OK_WIFI.
/// </summary>
public enum EPlatform_Network_Status
{
	Network_Status_Unknown = 0,
	Network_Status_None = 1,
	Network_Status_Dead = 2,
	Network_Status_OK_3G = 3,
	Network_Status_OK_WIFI = 4
}
