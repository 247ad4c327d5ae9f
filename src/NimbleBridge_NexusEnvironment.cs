/*
 * Hands the app's client ID and client secret to the native library through static P/Invokes, with
 * no storage or checks on the managed side.
 */
using System.Runtime.InteropServices;

using SimpleJSON;
using AOT;

public class NimbleBridge_NexusEnvironment
{
    public static void SetClientId (string clientId)
      {
        // Each setter is a single pass-through, so the native library alone decides what invalid
        // values do.
        NimbleBridge_NexusEnvironment_setClientId (clientId);
      }

    public static void SetClientSecret (string clientSecret)
      {
        NimbleBridge_NexusEnvironment_setClientSecret (clientSecret);
      }

    //
    // P/Invokes
    //
    
    [DllImport ("NimbleCInterfaceNexus2")] private static extern void NimbleBridge_NexusEnvironment_setClientId (string clientId);
    [DllImport ("NimbleCInterfaceNexus2")] private static extern void NimbleBridge_NexusEnvironment_setClientSecret (string clientSecret);
}
