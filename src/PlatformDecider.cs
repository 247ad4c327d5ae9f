/// <summary>
/// Chooses the platform implementation; always returns a new AndroidPlatform.
/// </summary>
public class PlatformDecider 
{
    public IPlatform Decide()
    {
        return new AndroidPlatform();
    }
}
