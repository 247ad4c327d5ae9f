/*
 * A static front for platform services: each method fetches the one shared IPlatform and forwards
 * the call to it, so callers never hold a platform object themselves. GetPlatform creates that
 * object lazily on first use through PlatformDecider and calls its Init before returning it. Every
 * later call reuses the cached object. A few methods answer locally instead: the bundle version,
 * the server environment, the current language, and Vibrate, which does nothing.
 */
using UnityEngine;

public class Platform
{
    /// <summary>
    /// Cached platform shared by every static method here; it stays null until the first
    /// GetPlatform call.
    /// </summary>
    private static IPlatform instance = null;
    private const string Staging = "stage";

    public static IPlatform GetPlatform()
    {
        // The first call builds and initialises the platform. Later calls skip this block and
        // return the same object, so any setup done on it persists for the process.
        if (instance == null)
        {
            PlatformDecider decider = new PlatformDecider();
            instance = decider.Decide();
            instance.Init();
        }

        return instance;
    }

    public static void Init()
    {
        IPlatform platform = Platform.GetPlatform();
        platform.Init();
    }

    public static void Resume()
    {
        IPlatform platform = Platform.GetPlatform();
        platform.Resume();
    }

    /// <summary>
    /// Audio source notifications are unregistered before the platform's own CleanUp runs, so that
    /// step happens even if CleanUp tears down what it depends on.
    /// </summary>
    public static void CleanUp()
    {
        IPlatform platform = Platform.GetPlatform();
        platform.UnregisterAudioSourceChangeNotifications();
        platform.CleanUp();
    }
    
    public static string GetMajorVersion()
    {
        IPlatform platform = Platform.GetPlatform();
        return platform.GetMajorVersion();
    }

    public static string GetBundleVersion()
    {
        return "2.20.1539010601";
    }
    
    public static void Crash()
    {
        IPlatform platform = Platform.GetPlatform();
        platform.Crash();
    }

    /// <summary>
    /// Fixed to the live environment whatever platform was chosen.
    /// </summary>
    public static EPlatform_Server_Environment GetServerEnv()
    {
        return EPlatform_Server_Environment.Server_Environment_Live;
    }

    /// <summary>
    /// Uses Unity's SystemLanguage enum name, such as "English", rather than asking the platform;
    /// GetCurrentLocale below goes to the platform.
    /// </summary>
    public static string GetCurrentLanguage()
    {
        return Application.systemLanguage.ToString();
    }

	public static string GetCurrentLocale()
	{
        IPlatform platform = Platform.GetPlatform();
        return platform.GetCurrentLocale();
	}

    public static bool IsOtherAudioPlaying()
    {
        IPlatform platform = Platform.GetPlatform();
        return platform.IsOtherAudioPlaying();
    }

    public static void WriteDataToRegistry(string Key, string value)
    {
        IPlatform platform = Platform.GetPlatform();
        platform.WriteDataToRegistry(Key, value);
    }

    /// <summary>
    /// The default, null unless given, is passed through unchanged for the platform to use when the
    /// key is absent.
    /// </summary>
    public static string ReadDataFromRegistry(string key, string defaultValue = null)
    {
        IPlatform platform = Platform.GetPlatform();
        return platform.ReadDataFromRegistry(key, defaultValue);
    }

    public static void RegisterRemoteNotifications()
    {
        IPlatform platform = Platform.GetPlatform();
        platform.RegisterRemoteNotifications();
    }

    public static void RegisterAudioSourceChangeNotifications(string objectName, string callback)
    {
        IPlatform platform = Platform.GetPlatform();
        platform.RegisterAudioSourceChangeNotifications(objectName, callback);
    }

    public static void UnregisterAudioSourceChangeNotifications()
    {
        IPlatform platform = Platform.GetPlatform();
        platform.UnregisterAudioSourceChangeNotifications();
    }

    public static void LogToConsole(string tag, string text)
    {
        IPlatform platform = Platform.GetPlatform();
        platform.LogToConsole(tag, text);
    }

    public static void Vibrate(string text)
    {
        
    }   

	public static void RegisterDeepLinkCommand(string command, string func)
    {
        IPlatform platform = Platform.GetPlatform();
        platform.RegisterDeepLinkCommand(command, func);
    }

    public static void RegisterDeepLinkObject(string name)
    {
        IPlatform platform = Platform.GetPlatform();
        platform.RegisterDeepLinkObject(name);
    }

    public static void RegisterDeepLinkScheme(string scheme)
    {
        IPlatform platform = Platform.GetPlatform();
        platform.RegisterDeepLinkScheme(scheme);
    }
    
    /// <summary>
    /// Number formatting is delegated entirely to the platform, so output can differ from one
    /// platform to another.
    /// </summary>
    public static string FormatNumber(double input)
    {
        IPlatform platform = Platform.GetPlatform();
        string output = platform.FormatNumber(input);
        return output;
    }
}
