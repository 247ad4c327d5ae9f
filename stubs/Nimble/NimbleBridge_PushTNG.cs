// Stands in for the native SDK's push notification component: there is no push service here, so starting it only logs.
public class NimbleBridge_PushTNG
{
    private NimbleBridge_PushTNG()
    {
    }

    public static NimbleBridge_PushTNG GetComponent()
    {
        return new NimbleBridge_PushTNG();
    }

    public void Start(string synergyId, double dateOfBirthSeconds, bool sandbox)
    {
        PDebug.Log("Push notifications not available; not started for " + synergyId);
    }
}
