/*
 * Wraps a native custom message addressed to a user. The public constructor has the native library
 * build it from the recipient, type, payload and payload type, then passes the returned pointer to
 * the NimbleBridge_MessagingMessage base, while the internal constructor wraps an existing
 * pointer. Each getter passes the wrapper back to native code to read one field.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_CustomMessage : NimbleBridge_MessagingMessage
{
    [DllImport("NimbleCInterfaceMessaging")] private static extern string NimbleBridge_CustomMessage_getRecipientUserId(NimbleBridge_MessagingMessage wrapper);
    [DllImport("NimbleCInterfaceMessaging")] private static extern string NimbleBridge_CustomMessage_getCustomType(NimbleBridge_MessagingMessage wrapper);
    [DllImport("NimbleCInterfaceMessaging")] private static extern string NimbleBridge_CustomMessage_getPayload(NimbleBridge_MessagingMessage wrapper);
    [DllImport("NimbleCInterfaceMessaging")] private static extern string NimbleBridge_CustomMessage_getPayloadType(NimbleBridge_MessagingMessage wrapper);
    [DllImport("NimbleCInterfaceMessaging")] private static extern IntPtr NimbleBridge_CustomMessage_CustomMessage(string recipientUserId, string customType, string payload, string payloadType);

    /// <summary>
    /// When payloadType is left out it is null, and the string marshaller passes null as a null
    /// pointer to the native constructor.
    /// </summary>
    public NimbleBridge_CustomMessage(string recipientUserId, string customType, string payload, string payloadType = null) : base(NimbleBridge_CustomMessage_CustomMessage(recipientUserId, customType, payload, payloadType)) { }
    internal NimbleBridge_CustomMessage(System.IntPtr handle) : base(handle) { }

    public string GetRecipientUserId() { return NimbleBridge_CustomMessage_getRecipientUserId(this); }
    public string GetCustomType() { return NimbleBridge_CustomMessage_getCustomType(this); }
    public string GetPayload() { return NimbleBridge_CustomMessage_getPayload(this); }
    public string GetPayloadType() { return NimbleBridge_CustomMessage_getPayloadType(this); }
}
