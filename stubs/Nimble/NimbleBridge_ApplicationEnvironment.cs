// Stands in for the native SDK's application environment: the app is not cracked and the device not jailbroken.
public class NimbleBridge_ApplicationEnvironment
{
    private NimbleBridge_ApplicationEnvironment()
    {
    }

    public static NimbleBridge_ApplicationEnvironment GetComponent()
    {
        return new NimbleBridge_ApplicationEnvironment();
    }

    public bool IsAppCracked()
    {
        return false;
    }

    public bool IsDeviceJailbroken()
    {
        return false;
    }
}
