/*
 * What the game asks of the device it runs on. Platform reaches it through PlatformDecider.
 */
public interface IPlatform
{
	void Init();
	void Resume();
	void CleanUp();
	string GetMajorVersion();
	string GetFullBundleVersion();
	void Crash();

	/// <summary>
	/// In "xx_YY" form, e.g. "en_US".
	/// </summary>
	string GetCurrentLocale();
	bool IsOtherAudioPlaying();
	void WriteDataToRegistry(string Key, string value);
	string ReadDataFromRegistry(string key, string defaultValue);
	void RegisterRemoteNotifications();
	void RegisterAudioSourceChangeNotifications(string objectName, string callback);
	void UnregisterAudioSourceChangeNotifications();
	void LogToConsole(string tag, string text);
	void RegisterDeepLinkCommand(string command, string func);
	void RegisterDeepLinkObject(string name);
	void RegisterDeepLinkScheme(string scheme);
	string FormatNumber(double input);
}
