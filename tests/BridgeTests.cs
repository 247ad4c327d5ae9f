// The native SDK bridge's services against the native stand-in: each request calls back once, on the next frame, with
// no error and the stand-in's empty answer.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BridgeTests {
	static List<NimbleBridge_Error> Errors() {
		Play.Start(frames: 1);
		return new List<NimbleBridge_Error>();
	}

	static void NoErrorsAfterOneFrame(List<NimbleBridge_Error> errors, int count) {
		Assert.Empty(errors);
		EngineDriver.Step();
		Assert.Equal(count, errors.Count);
		Assert.All(errors, e => Assert.True(e.IsNull()));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void IdentityLoginCallsBackOnceWithNoPersonas() {
		var errors = Errors();
		int personas = -1;
		NimbleBridge_Identity.GetComponent().GetAuthenticatorById("facebook").Login(new NimbleBridge_LoginParams(), (a, e) => { errors.Add(e); personas = a.GetPersonas().Length; });
		NoErrorsAfterOneFrame(errors, 1);
		Assert.Equal(0, personas);
	}

	[Fact]
	public void FriendsRefreshGivesAnEmptyList() {
		Errors();
		var list = (NimbleBridge_FriendsList)Activator.CreateInstance(typeof(NimbleBridge_FriendsList), true);
		string[] friends = null;
		list.RefreshFriendsList(new NimbleBridge_FriendsRefreshBasicInfo(), (l, scope, result) => friends = l.GetFriends());
		Assert.Null(friends);
		EngineDriver.Step();
		Assert.Empty(friends);
	}

	[Fact]
	public void GroupSearchFiltersCheckTheirArgumentsAndGroupsConnect() {
		var errors = Errors();
		var filters = new NimbleBridge_GroupSearchRequest().attributeFilters;
		Assert.True(filters.AddFilter("level", 1, 10));
		Assert.False(filters.AddFilter("level", 10, 1));
		Assert.False(filters.AddFilter("", 3));
		Assert.False(filters.AddFilter("level", false, 0, false, 0));
		NimbleBridge_GroupNotificationService.GetComponent().Connect(errors.Add);
		NoErrorsAfterOneFrame(errors, 1);
	}

	[Fact]
	public void MessagingConnectsAndSendsToAChannel() {
		var errors = Errors();
		var messaging = NimbleBridge_MessagingService.GetComponent();
		int channels = -1;
		messaging.Connect((c, e) => { errors.Add(e); channels = c.Length; }, new NimbleBridge_MessagingNotificationListener());
		messaging.SendMessage(new NimbleBridge_ChatMessage("hello"), errors.Add);
		NoErrorsAfterOneFrame(errors, 2);
		Assert.Equal(0, channels);
	}

	[Fact]
	public void PresenceConnectsAndUpdates() {
		var errors = Errors();
		var presence = NimbleBridge_PresenceService.GetComponent();
		presence.Connect(errors.Add);
		Assert.True(presence.UpdateStatus("online").IsNull());
		NoErrorsAfterOneFrame(errors, 1);
	}

	[Fact]
	public void ArubaTriggerRequestCallsBackWithAnEmptyTrigger() {
		var errors = Errors();
		string id = null;
		NimbleBridge_ArubaService.GetComponent().RequestTrigger("level_end", new Dictionary<string, string> { { "level", "1" } },
			new NimbleBridge_ArubaService.AssetResolution(1024, 768), (t, e) => { errors.Add(e); id = t.getTriggerId(); });
		NoErrorsAfterOneFrame(errors, 1);
		Assert.Equal("", id);
	}

	[Fact]
	public void TrackingLogsAPinEventAndRefusesOneWithoutAName() {
		Errors();
		var tracking = NimbleBridge_TrackingService.GetService();
		Assert.True(tracking.LogEvent(new Tracking.PinBootStartEvent("launch", "success")).IsNull());
		NimbleBridge_Error error = tracking.LogEvent(new Tracking.PinEvent(""));
		Assert.Equal((int)NimbleBridge_Error.Code.INVALID_ARGUMENT, error.GetCode());
		Assert.Contains("Invalid event name", error.GetReason());
	}

	[Fact]
	public void SocialSignInsCallBackOnceWithNoError() {
		var errors = Errors();
		NimbleBridge_Twitter.GetComponent().Login(errors.Add);
		NimbleBridge_Twitch.GetComponent().Login(errors.Add);
		NimbleBridge_Kakao.GetComponent().Login(errors.Add);
		NimbleBridge_Line.GetComponent().Login(errors.Add);
		NoErrorsAfterOneFrame(errors, 4);
	}
}
