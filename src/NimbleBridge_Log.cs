/*
 * The bridge's log: error lines carry the reporting component's tag.
 */
public static class NimbleBridge_Log
{
    public static void LOGES(string tag, string message)
    {
        PDebug.LogError("[" + tag + "] " + message);
    }
}
