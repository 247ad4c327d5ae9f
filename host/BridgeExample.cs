// Calls each service of the native SDK bridge once, as a game would, against the native stand-in, and prints what
// comes back. The bridge's callbacks run on the main thread's next frame, so Run steps the engine after the calls.
// The text is sent as the chat message and as the Pin event's required source; the native side appends a logged event
// to tracking.log in the save folder, and the example prints that line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class BridgeExample
{
	public static void Run(string text, Action<string> print)
	{
		NimbleBridge_Authenticator authenticator = NimbleBridge_Identity.GetComponent().GetAuthenticatorById("facebook");
		authenticator.Login(new NimbleBridge_LoginParams(), (loggedIn, error) =>
			print("identity login: error " + error + ", personas " + loggedIn.GetPersonas().Length));

		// No bridge call hands out a friends list; the bridge itself makes one this way for its callbacks.
		var friendsList = (NimbleBridge_FriendsList)Activator.CreateInstance(typeof(NimbleBridge_FriendsList), true);
		friendsList.RefreshFriendsList(new NimbleBridge_FriendsRefreshBasicInfo(), (list, scope, result) =>
			print("friends refresh: friends " + list.GetFriends().Length + ", success " + result.IsSuccess()));

		var search = new NimbleBridge_GroupSearchRequest { partialName = "peg", excludeFull = true };
		print("group search filter added: " + search.attributeFilters.AddFilter("level", 1, 10));
		NimbleBridge_GroupNotificationService.GetComponent().Connect(error => print("groups connect: error " + error));

		var messaging = NimbleBridge_MessagingService.GetComponent();
		messaging.Connect((channels, error) => print("messaging connect: channels " + channels.Length + ", error " + error),
			new NimbleBridge_MessagingNotificationListener());
		var message = new NimbleBridge_ChatMessage(text);
		messaging.SendMessage(message, error => print("messaging send: '" + message.GetText() + "', error " + error));

		var presence = NimbleBridge_PresenceService.GetComponent();
		presence.Connect(error => print("presence connect: error " + error));
		print("presence update: error " + presence.UpdateStatus("online"));

		NimbleBridge_ArubaService.GetComponent().RequestTrigger("level_end", new Dictionary<string, string> { { "level", "1" } },
			new NimbleBridge_ArubaService.AssetResolution(1024, 768),
			(trigger, error) => print("aruba trigger: id '" + trigger.getTriggerId() + "', error " + error));

		NimbleBridge_Error logged = NimbleBridge_TrackingService.GetService().LogEvent(new Tracking.PinBootStartEvent(text, "success"));
		print("tracking pin event: " + (logged.IsNull() ? "tracking.log " + File.ReadLines(Path.Combine(Application.persistentDataPath, "tracking.log")).Last() : logged.ToString().TrimEnd()));

		NimbleBridge_Twitter.GetComponent().Login(error => print("twitter login: error " + error));
		NimbleBridge_Twitch.GetComponent().Login(error => print("twitch login: error " + error));
		NimbleBridge_Kakao.GetComponent().Login(error => print("kakao login: error " + error));
		NimbleBridge_Line.GetComponent().Login(error => print("line login: error " + error));

		EngineDriver.Step();
	}
}
