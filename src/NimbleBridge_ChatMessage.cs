/*
 * Wraps a native chat message. The public constructor asks the native library to create one from
 * text and passes the returned pointer to the NimbleBridge_MessagingMessage base, while the
 * internal constructor wraps an existing pointer. The accessors pass the wrapper itself back to
 * native code to read or replace the text.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_ChatMessage : NimbleBridge_MessagingMessage
{
    [DllImport("NimbleCInterfaceMessaging")] private static extern string NimbleBridge_ChatMessage_getText(NimbleBridge_MessagingMessage wrapper);
    [DllImport("NimbleCInterfaceMessaging")] private static extern void NimbleBridge_ChatMessage_setText(NimbleBridge_MessagingMessage wrapper, string text);
    [DllImport("NimbleCInterfaceMessaging")] private static extern string NimbleBridge_ChatMessage_getOriginalText(NimbleBridge_MessagingMessage wrapper);
    [DllImport("NimbleCInterfaceMessaging")] private static extern IntPtr NimbleBridge_ChatMessage_ChatMessage(string text);

    public NimbleBridge_ChatMessage(string text) : base(NimbleBridge_ChatMessage_ChatMessage(text)) { }
    internal NimbleBridge_ChatMessage(System.IntPtr handle) : base(handle) { }

    public string GetText() { return NimbleBridge_ChatMessage_getText(this); }
    public void SetText(string text) { NimbleBridge_ChatMessage_setText(this, text); }
    public string GetOriginalText() { return NimbleBridge_ChatMessage_getOriginalText(this); }
}
