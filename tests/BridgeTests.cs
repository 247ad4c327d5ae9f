// The native SDK bridge's services against the native stand-in: each request calls back on the next frame with no
// error, and what the game hands over (a chat message's text, a tracking event, trigger names) comes back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

/// <summary>
/// Each fact starts a fresh game through Errors and makes bridge requests whose callbacks record
/// what they receive. It then steps the engine once and checks what arrived. The tracking facts
/// instead read the log file that the native side writes into the save folder.
/// </summary>
public class BridgeTests {
	// The native side reads the save folder's setting from the process environment, as a shell sets it; the managed
	// Environment.SetEnvironmentVariable that Play.Start calls does not reach it.
	[DllImport("libc")] static extern int setenv(string name, string value, int overwrite);

	/// <summary>
	/// Starts the game for one frame, then hands the native side the folder that Play.DataDir
	/// names, so that tracking.log lands where the tests read it. The list it returns collects the
	/// errors the callbacks pass back.
	/// </summary>
	static List<NimbleBridge_Error> Errors() {
		Play.Start(frames: 1);
		setenv("GAME_DATA_DIR", Play.DataDir, 1);
		return new List<NimbleBridge_Error>();
	}

	/// <summary>
	/// Shows the callbacks are deferred. Nothing has arrived before the step, and exactly count
	/// have arrived after one EngineDriver.Step. Each carries a null error, and the game logged no
	/// errors of its own. Two requests made in the same frame both answer on that step, giving
	/// count 2.
	/// </summary>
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
		// The callback records the error and counts the authenticator's personas. Because personas
		// starts at -1, a callback that never ran fails the later check against 0.
		NimbleBridge_Identity.GetComponent().GetAuthenticatorById("facebook").Login(new NimbleBridge_LoginParams(), (a, e) => { errors.Add(e); personas = a.GetPersonas().Length; });
		NoErrorsAfterOneFrame(errors, 1);
		Assert.Equal(0, personas);
	}

	[Fact]
	public void FriendsRefreshGivesAnEmptyListAndSucceeds() {
		Errors();
		// Passing true lets Activator reach a parameterless constructor that is not public.
		var list = (NimbleBridge_FriendsList)Activator.CreateInstance(typeof(NimbleBridge_FriendsList), true);
		string[] friends = null;
		bool success = false;
		list.RefreshFriendsList(new NimbleBridge_FriendsRefreshBasicInfo(), (l, scope, result) => { friends = l.GetFriends(); success = result.IsSuccess(); });
		// Null before the step shows the callback did not run at once. After one step the list is
		// empty but not null.
		Assert.Null(friends);
		EngineDriver.Step();
		Assert.Empty(friends);
		Assert.True(success);
	}

	[Fact]
	public void GroupSearchFiltersCheckTheirArgumentsAndGroupsConnect() {
		var errors = Errors();
		var filters = new NimbleBridge_GroupSearchRequest().attributeFilters;
		Assert.True(filters.AddFilter("level", 1, 10));
		// From and to given in falling order (10, 1) are refused, and so are an empty attribute
		// name and the five-argument form with these values.
		Assert.False(filters.AddFilter("level", 10, 1));
		Assert.False(filters.AddFilter("", 3));
		Assert.False(filters.AddFilter("level", false, 0, false, 0));
		// errors.Add is passed as the callback itself, so each error the connect reports goes
		// straight into the list.
		NimbleBridge_GroupNotificationService.GetComponent().Connect(errors.Add);
		NoErrorsAfterOneFrame(errors, 1);
	}

	[Fact]
	public void MessagingConnectsAndSendsAMessageThatKeepsItsText() {
		var errors = Errors();
		var messaging = NimbleBridge_MessagingService.GetComponent();
		int channels = -1;
		// Connect and SendMessage both answer on the same frame, hence the count of 2 checked
		// after the step.
		messaging.Connect((c, e) => { errors.Add(e); channels = c.Length; }, new NimbleBridge_MessagingNotificationListener());
		var message = new NimbleBridge_ChatMessage("hello");
		messaging.SendMessage(message, errors.Add);
		NoErrorsAfterOneFrame(errors, 2);
		Assert.Equal(0, channels);
		// SetText changes what GetText returns, while GetOriginalText keeps the constructor's
		// "hello".
		message.SetText("hi");
		Assert.Equal("hi", message.GetText());
		Assert.Equal("hello", message.GetOriginalText());
		Assert.Equal(NimbleBridge_MessageType.CHAT_MESSAGE, message.GetMessageType());
	}

	[Fact]
	public void PresenceConnectsAndUpdates() {
		var errors = Errors();
		var presence = NimbleBridge_PresenceService.GetComponent();
		presence.Connect(errors.Add);
		// UpdateStatus hands back its error at once, null here, unlike Connect, which answers on
		// the next frame.
		Assert.True(presence.UpdateStatus("online").IsNull());
		NoErrorsAfterOneFrame(errors, 1);
	}

	[Fact]
	public void ArubaTriggerRequestCallsBackWithATriggerPerName() {
		var errors = Errors();
		var ids = new List<string>();
		// Two trigger names give two callbacks, and the ids come back in the order the names were
		// passed.
		NimbleBridge_ArubaService.GetComponent().RequestTriggers(new[] { "level_end", "level_start" }, new Dictionary<string, string> { { "level", "1" } },
			new[] { new NimbleBridge_ArubaService.AssetResolution(1024, 768) }, (t, e) => { errors.Add(e); ids.Add(t.getTriggerId()); });
		NoErrorsAfterOneFrame(errors, 2);
		Assert.Equal(new[] { "level_end", "level_start" }, ids);
	}

	[Fact]
	public void TrackingLogsAPinEventToTheSaveFolderAndRefusesOneWithoutAName() {
		Errors();
		var tracking = NimbleBridge_TrackingService.GetService();
		// The file is read straight after LogEvent returns. Its last line holds the event name
		// under core.en and the constructor's two arguments as source and status.
		Assert.True(tracking.LogEvent(new Tracking.PinBootStartEvent("launch", "success")).IsNull());
		string log = Path.Combine(Play.DataDir, "tracking.log");
		Assert.EndsWith("{\"type\":\"pin\",\"parameters\":{\"core\":{\"en\":\"boot_start\"},\"source\":\"launch\",\"status\":\"success\"}}\n", File.ReadAllText(log));
		// The length is kept so the refused event below can be shown to add nothing to the log.
		long logged = new FileInfo(log).Length;
		// An empty name comes back as an INVALID_ARGUMENT error with a reason, rather than being
		// written.
		NimbleBridge_Error error = tracking.LogEvent(new Tracking.PinEvent(""));
		Assert.Equal((int)NimbleBridge_Error.Code.INVALID_ARGUMENT, error.GetCode());
		Assert.Contains("Invalid event name", error.GetReason());
		Assert.Equal(logged, new FileInfo(log).Length);
	}

	[Fact]
	public void TrackingLogsLargeNumbersExactly() {
		Errors();
		// 16777217 and 16777219 lie just past 2^24, beyond which single-precision floats skip odd
		// integers. A float would log them as 16777216 and 16777220, so the exact digits show the
		// values kept integer precision. mdur comes from the constructor, gdur from
		// setGameplayDuration.
		var modeExit = new Tracking.PinModeExitEvent("mode", "leave", 16777217);
		modeExit.setGameplayDuration(16777219);
		Assert.True(NimbleBridge_TrackingService.GetService().LogEvent(modeExit).IsNull());
		Assert.EndsWith("\"mdur\":16777217,\"gdur\":16777219}}\n", File.ReadAllText(Path.Combine(Play.DataDir, "tracking.log")));
	}

	[Fact]
	public void TrackingLogsATransactionWithTheFirstPartysIdsAndBalances() {
		Errors();
		// The first-party id dictionary comes out under party1id, and the parsed JSON array comes
		// out unchanged under bal1.
		var transaction = new Tracking.PinTransactionEvent("spend", "purchase", "free", "success", new Dictionary<string, string> { { "synergy", "42" } },
			SimpleJSON.JSON.Parse("[{\"name\":\"coins\",\"amount\":5}]"));
		Assert.True(NimbleBridge_TrackingService.GetService().LogEvent(transaction).IsNull());
		Assert.EndsWith("\"party1id\":{\"synergy\":\"42\"},\"bal1\":[{\"name\":\"coins\",\"amount\":5}]}}\n", File.ReadAllText(Path.Combine(Play.DataDir, "tracking.log")));
	}

	[Fact]
	public void BridgeCommandSendsTheTextAndShowsAnEmptyOneRefused() {
		Errors();
		// The double space survives in each report, so the command passes its text on as typed
		// rather than split into words. With an empty quoted text, the tracking step reports error
		// 100 for the empty source.
		string sent = Play.Do("bridge hello  there");
		Assert.Contains("messaging send: 'hello  there', error no error", sent);
		Assert.Contains("aruba trigger: id 'level_end', error no error", sent);
		Assert.Contains("tracking pin event: tracking.log {\"type\":\"pin\",\"parameters\":{\"core\":{\"en\":\"boot_start\"},\"source\":\"hello  there\"", sent);
		Assert.Contains("tracking pin event: error 100: Null/empty value for key source", Play.Do("bridge \"\""));
	}

	[Fact]
	public void SocialSignInsCallBackOnceWithNoError() {
		var errors = Errors();
		// Four logins made in one frame give four callbacks on the next.
		NimbleBridge_Twitter.GetComponent().Login(errors.Add);
		NimbleBridge_Twitch.GetComponent().Login(errors.Add);
		NimbleBridge_Kakao.GetComponent().Login(errors.Add);
		NimbleBridge_Line.GetComponent().Login(errors.Add);
		NoErrorsAfterOneFrame(errors, 4);
	}
}
