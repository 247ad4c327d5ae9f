// The services the global objects hold: tunables, saving and cloud save, A/B tests, network, Facebook and its messages,
// notifications, metrics, ads and the native alert, each from the start as a player meets them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Facebook.Unity;
using UnityEngine;
using Xunit;

public class ServiceTests {
	static string Folder() {
		string dir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(dir, "server"));
		return dir;
	}

	static string InFolder(string dir, string name) => Path.Combine(dir, name);

	// A player on this device who passed the age gate and the first level; registry: more "key":"value" pairs.
	static string Returning(int lives = 5, string save = "", string registry = "") {
		string dir = Folder();
		// A schema-5 save at maxLevelPlayed 1 with the given lives, the next life an hour away,
		// and level000 kept with score 1000 and 3 stars. The save text goes inside the object, so
		// it must begin with a comma.
		File.WriteAllText(InFolder(dir, "persistedData.json"), "{\"schemaVersion\":5,\"maxLevelPlayed\":1,\"lifeCount\":" + lives
			+ ",\"nextLifeTime\":\"" + DateTime.UtcNow.AddHours(1).ToString("o") + "\",\"levels\":[\"level000|False|1000|3|0|False\"]" + save + "}");
		// AgeGateFlag 30 passes the age gate. As with save, extra registry pairs must begin with a
		// comma.
		File.WriteAllText(InFolder(dir, "device_registry.json"), "{\"AgeGateFlag\":\"30\"" + registry + "}");
		return dir;
	}

	// The Facebook user of the sign-in stand-in: player 100 with a friend who plays (200) and one who does not (300).
	static void FacebookUser(string dir, string token = "token100", params string[] requests) {
		File.WriteAllBytes(InFolder(dir, "picture.png"), new byte[0]);
		string picture = "\"picture\":{\"data\":{\"url\":\"file://" + InFolder(dir, "picture.png") + "\",\"is_silhouette\":false}}";
		File.WriteAllText(InFolder(dir, "facebook_user.json"), "{\"id\":\"100\",\"name\":\"Pat\",\"first_name\":\"Pat\",\"token\":\"" + token + "\"," + picture
			+ ",\"friends\":[{\"id\":\"200\",\"name\":\"Fran\",\"installed\":true," + picture + "},{\"id\":\"300\",\"name\":\"Nia\",\"installed\":false," + picture + "}]"
			+ ",\"apprequests\":[" + string.Join(",", requests) + "]}");
	}

	/// <summary>
	/// An app request from friend 200, created daysAgo days before now. The data field holds the
	/// request kind, such as GrantLife or RequestLife.
	/// </summary>
	static string Request(string id, string type, double daysAgo) =>
		"{\"id\":\"" + id + "\",\"data\":\"" + type + "\",\"created_time\":\"" + DateTime.UtcNow.AddDays(-daysAgo).ToString("o") + "\",\"from\":{\"id\":\"200\",\"name\":\"Fran\"}}";

	static void ServerTunables(string dir, string values) {
		// Version 2 is newer than the shipped version "1", so a start with the server takes these
		// values.
		File.WriteAllText(InFolder(dir, "server/tunableDataVersion.txt"), "2");
		File.WriteAllText(InFolder(dir, "server/tunableData.json"), "{\"version\":\"2\"," + values + "}");
	}

	static void LogIn() {
		// Opens the Facebook sign-in from the messages button. The 60 frames give the login time
		// to finish.
		Play.Do("press messagesFacebookButton");
		Play.Do("press fbButton");
		EngineDriver.RunFrames(60);
	}

	static void Settings() {
		Play.Get<MetaMapHUD>().OnSettingsButtonRelease();
		EngineDriver.RunFrames(5);
	}

	// Starts with the local server stand-in on a free port, as the host does when GAME_SERVER=1.
	sealed class Server : IDisposable {
		public string Start(string dir) {
			// Port 0 lets the operating system pick a free port. The listener is stopped straight
			// away so the game's own server can bind that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Environment.SetEnvironmentVariable("GAME_SERVER_PORT", ((IPEndPoint)probe.LocalEndpoint).Port.ToString());
			probe.Stop();
			Environment.SetEnvironmentVariable("GAME_SERVER", "1");
			return Play.Start(dataDir: dir);
		}

		public void Dispose() {
			// Stops the server and clears its variables, so later starts without a Server run with
			// no server.
			LocalGameServer.Stop();
			foreach (string name in new[] { "GAME_SERVER", "GAME_SERVER_PORT", "GAME_SERVER_URL" }) Environment.SetEnvironmentVariable(name, null);
		}
	}

	[Fact]
	public void TunablesComeFromTheShippedDefaultsThenFromANewerServerVersion() {
		Play.Start();
		// With no server only the shipped defaults load: version 1, with maxLives 5.
		Assert.Equal("1", SharedManagers.serverTunablesManager.latestVersion);
		Assert.Equal(5, ServerTunablesManager.QueryInt("maxLives", 0));
		string dir = Folder();
		ServerTunables(dir, "\"maxLives\":7");
		// The server start fetches version 2 and stores its number in the folder. The using block
		// stops the server before the next start.
		using (var server = new Server()) server.Start(dir);
		Assert.Equal(7, ServerTunablesManager.QueryInt("maxLives", 0));
		Assert.Equal("2", File.ReadAllText(InFolder(dir, "latestTunableDataVersion.txt")));
		// This start has no server, so maxLives 7 must come from the values kept in the folder.
		Play.Start(dataDir: dir);
		Assert.Equal(7, ServerTunablesManager.QueryInt("maxLives", 0));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void ProgressIsSavedAndReadBackOnTheNextStart() {
		string dir = Returning();
		Play.Start(dataDir: dir);
		// A higher score of 4321 but only 2 stars: the entry keeps the new score and the earlier
		// best of 3 stars.
		PersistedDataManager.instance.RecordLevelData("level000", 4321, 2);
		// Writes now rather than waiting for the throttled save.
		PersistedDataManager.instance.SaveImmediate();
		Assert.Contains("level000|False|4321|3", File.ReadAllText(InFolder(dir, "persistedData.json")));
		Play.Start(dataDir: dir);
		Assert.Equal(4321, PersistedDataManager.instance.GetLevelMaxScore("level000"));
		Assert.Equal(3, PersistedDataManager.instance.GetLevelMaxStars("level000"));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void AnOldXmlSaveIsMigratedAndDeleted() {
		string dir = Folder();
		// The variable is set before the XML save so the persistor writes into this folder.
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		var old = new PersistedData { schemaVersion = 4, coinBalance = 321, playerID = "Unknown" };
		Assert.True(new XMLDataPersistor { data = old }.Save());
		Play.Start(dataDir: dir);
		Assert.Equal(321, PersistedDataManager.instance.GetCoinBalance());
		// After migration the XML file is gone and the JSON save holds the coins.
		Assert.False(File.Exists(InFolder(dir, "persistedData.xml")));
		Assert.Contains("\"coinBalance\":321", File.ReadAllText(InFolder(dir, "persistedData.json")));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void AnOldXmlSaveOutlivesAStopBeforeTheFirstSave() {
		string dir = Folder();
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		Assert.True(new XMLDataPersistor { data = new PersistedData { schemaVersion = 4, coinBalance = 321, playerID = "Unknown" } }.Save());
		// With 0 frames the game stops before its first save. The next start must still find and
		// migrate the XML save.
		Play.Start(dataDir: dir, frames: 0);
		Play.Start(dataDir: dir);
		Assert.Equal(321, PersistedDataManager.instance.GetCoinBalance());
	}

	[Fact]
	public void CloudSaveMergesTheAccountsProgressIntoAnotherInstall() {
		using (var server = new Server()) {
			string first = Returning();
			server.Start(first);
			PersistedDataManager.instance.RecordLevelData("level003", 5000, 3);
			PersistedDataManager.instance.SaveImmediate();
			// Waits up to 3000 frames for the server's saves file to hold level003.
			// ReadWhenWritten reads a file mid-write as empty, so the loop simply retries.
			Assert.True(EngineDriver.RunUntil(() => ReadWhenWritten(InFolder(first, "server/saves.json")).Contains("level003"), 3000));
			EngineDriver.RunFrames(5);
			string second = Folder();
			// A second install: a fresh folder that holds only the server's saves file.
			File.Copy(InFolder(first, "server/saves.json"), InFolder(second, "server/saves.json"));
			server.Start(second);
			// Both level003 and level000's 1000 come from the cloud copy, because the second
			// folder started with no local save.
			Assert.Equal(5000, PersistedDataManager.instance.GetLevelMaxScore("level003"));
			Assert.Equal(1000, PersistedDataManager.instance.GetLevelMaxScore("level000"));
			Assert.Empty(Play.Errors);
		}
	}

	[Fact]
	public void ASaveWithAnExpiredFacebookTokenLogsThePlayerOut() {
		using (var server = new Server()) {
			string dir = Returning(save: ",\"playerFBID\":\"100\",\"playerFBToken\":\"old\"");
			FacebookUser(dir, token: "");
			File.WriteAllText(InFolder(dir, "facebook_session.json"), "{}");
			// The kept session is back before the map wakes, so the first save at start carries the expired token.
			server.Start(dir);
			// The refused save logs the player out: the session file is deleted and no Facebook id
			// is left.
			Assert.False(FB.IsLoggedIn);
			Assert.False(File.Exists(InFolder(dir, "facebook_session.json")));
			Assert.Null(SharedManagers.facebookManager.GetFBID());
		}
	}

	[Fact]
	public void ASecondSaveWithinTheServersIntervalIsRefused() {
		using (var server = new Server()) {
			server.Start(Returning());
			var statuses = new List<Endure.EndureResponseStatus>();
			// A second persistor for another account. Its merge callback keeps the server's copy
			// and its load callback does nothing.
			var persistor = Endure.Persistor<PublicPersistedData>.Create(Endure.UnityHttpStringPoster.GetInstance(), Play.DataDir,
				PersistedDataManager.GetServerURL(), (last, attempted, onServer) => onServer, data => { });
			Endure.Account account = Endure.Account.CreateNoAuth("another");
			persistor.save(account, new PublicPersistedData(), statuses.Add);
			// The first reply must arrive before the second save, so the second falls within the
			// server's interval.
			Assert.True(EngineDriver.RunUntil(() => statuses.Count == 1, 3000));
			persistor.save(account, new PublicPersistedData(), statuses.Add);
			Assert.Equal(new[] { Endure.EndureResponseStatus.Success, Endure.EndureResponseStatus.RequestLimitExceeded }, statuses);
		}
	}

	[Fact]
	public void ABTestVariablesReachTheTestables() {
		string dir = Returning();
		// life_max_count_adjustment 2 is added to the default 5 lives, giving 7. The test id "life
		// test_1" reaches telemetry with its space and underscore removed.
		File.WriteAllText(InFolder(dir, "swrve_resources.json"), "{\"global_level_tunables\":{\"life_recharge\":\"20\",\"life_max_count_adjustment\":\"2\",\"ab_test_id\":\"life test_1\"}}");
		Play.Start(dataDir: dir);
		Assert.Equal(7, LifeManager.CalculateMaxLives());
		Assert.Equal("lifetest1", MetricsManager.telemetry_abti);
	}

	[Fact]
	public void ABTestMultipliersKeepTheirDecimalPointOnADeviceThatWritesACommaDecimal() {
		string dir = Folder();
		File.WriteAllText(InFolder(dir, "swrve_resources.json"), "{\"level001_tunables\":{\"shot_count_multiplier\":\"1.5\"}}");
		var culture = System.Globalization.CultureInfo.CurrentCulture;
		// de-DE uses a comma as the decimal mark. The "1.5" multiplier must still be read as 1.5
		// for the ball count to come to 15.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try {
			Play.Start("level001", dir);
			Assert.Equal(15, Managers.boardManager.ballCount);
		} finally {
			// Restored in finally, so a failed assertion does not leave later tests on the German
			// culture.
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void WithADeadNetworkFacebookLogInIsNotTried() {
		string dir = Returning();
		FacebookUser(dir);
		Play.Start(dataDir: dir);
		NimbleBridge_Network.Status = 2;
		LogIn();
		Assert.False(FB.IsLoggedIn);
		Assert.False(File.Exists(InFolder(dir, "facebook_session.json")));
	}

	// A returning player logged in to Facebook, whose friend 200 has a save on the server that reached level003 (or the level given).
	static string LoggedInWithAFriend(Server server, int friendLevel = 3) {
		string dir = Returning();
		FacebookUser(dir);
		// The server's saves hold friend 200's public save at maxLevelPlayed friendLevel. For
		// example, 3 puts the friend on node_level002.
		File.WriteAllText(InFolder(dir, "server/saves.json"), "{\"PublicPersistedData\":{\"200\":{\"rev\":1,\"dto\":{\"schemaVersion\":1,\"maxLevelPlayed\":" + friendLevel + ",\"playerFBID\":\"200\"}}}}");
		server.Start(dir);
		LogIn();
		return dir;
	}

	[Fact]
	public void FacebookLogInShowsFriendsOnTheMapAndLogOutClearsThem() {
		using (var server = new Server()) {
			string dir = LoggedInWithAFriend(server);
			Assert.Equal("100", SharedManagers.facebookManager.GetFBID());
			// Only friend 200 is listed, because friend 300 has not installed the game.
			Assert.Equal(new[] { "200" }, SharedManagers.iMFSManager.GetSortedFriendIDs());
			Assert.NotNull(Commands.Find("node_level002").GetComponentInChildren<MetaMapFriendIndicator>());
			// Waits for the player's own save to reach the server under id 100.
			Assert.True(EngineDriver.RunUntil(() => ReadWhenWritten(InFolder(dir, "server/saves.json")).Contains("\"100\":"), 3000));
			Settings();
			// Logging out from settings: the Facebook button, the confirmation, then disconnect.
			Play.Do("press facebookButton");
			Play.Do("press yesButton");
			Play.Do("press disconnectButton");
			Assert.Null(SharedManagers.facebookManager.GetFBID());
			Assert.Null(SharedManagers.iMFSManager.GetSortedFriendIDs());
			Assert.Null(Commands.Find("node_level002").GetComponentInChildren<MetaMapFriendIndicator>());
			Assert.Empty(Play.Errors);
		}
	}

	[Fact]
	public void FriendsStayOnTheMapAfterALevelAndOnTheNextStart() {
		using (var server = new Server()) {
			string dir = LoggedInWithAFriend(server);
			Play.Do("load level000");
			// The screen print after loading the map shows the friend's count on level002's locked
			// node. It must survive both a level and a new start.
			Assert.Contains("level002 locked (friends 1)", Play.Do("load metamap"));
			Assert.Contains("level002 locked (friends 1)", server.Start(dir));
			Assert.Empty(Play.Errors);
		}
	}

	// On a start where the server can't be reached, a new friend's data fails to load and the friend cached earlier stays on the map.
	[Fact]
	public void WithTheServerUnreachableTheFriendCachedEarlierStaysOnTheMap() {
		string dir;
		// The server is disposed right after login, so the next start cannot reach it.
		using (var server = new Server()) dir = LoggedInWithAFriend(server);
		string user = InFolder(dir, "facebook_user.json");
		// Adds friend 400, who has installed the game but has no data the game can now load.
		File.WriteAllText(user, File.ReadAllText(user).Replace("\"friends\":[", "\"friends\":[{\"id\":\"400\",\"name\":\"Lou\",\"installed\":true},"));
		Play.Start(dataDir: dir);
		Assert.NotNull(Commands.Find("node_level002").GetComponentInChildren<MetaMapFriendIndicator>());
		Assert.Empty(Play.Errors);
	}

	// A friend who has played more levels than this version holds stands on its last node.
	[Fact]
	public void AFriendPastTheLastLevelStandsOnTheLastNode() {
		using (var server = new Server()) {
			LoggedInWithAFriend(server, friendLevel: 50);
			Assert.NotNull(Commands.Find("node_level004").GetComponentInChildren<MetaMapFriendIndicator>());
			Assert.Empty(Play.Errors);
		}
	}

	[Fact]
	public void AFriendOnThePlayersNodeStaysACountBesideThePlayerAfterALevel() {
		using (var server = new Server()) {
			LoggedInWithAFriend(server, friendLevel: 1);
			// A friend at maxLevelPlayed 1 shares the player's node and shows as a "+1" count.
			Assert.Contains("text: +1", Play.Do("screen"));
			Play.Do("load level000");
			Assert.Contains("text: +1", Play.Do("load metamap"));
		}
	}

	[Fact]
	public void AcceptingAGiftAddsALifeAndAcceptingARequestSendsOne() {
		string dir = Returning(lives: 3);
		// Three requests: r1, a gift from 1 day ago; r2, a gift from 30 days ago; and r3, a life
		// request from now.
		FacebookUser(dir, "token100", Request("r1", "GrantLife", 1), Request("r2", "GrantLife", 30), Request("r3", "RequestLife", 0));
		Play.Start(dataDir: dir);
		LogIn();
		Assert.Contains("messageCountText: 2", Play.Do("screen")); // the unread messages
		// Only two messages count as unread, and r2 has left the user file, so the 30-day-old gift
		// is dropped at login.
		Assert.DoesNotContain("\"r2\"", File.ReadAllText(InFolder(dir, "facebook_user.json")));
		Play.Do("press messagesButton");
		EngineDriver.RunFrames(60);
		Play.Do("press selectAllButton");
		string screen = Play.Do("press acceptButton");
		// Select all and accept: r1's gift raises lives from 3 to 4, and answering r3 shows
		// "Sent!".
		Assert.Equal(4, LifeManager.instance.GetLifeCount());
		Assert.Contains("Sent!", screen);
		// No request id is left after the apprequests key in the user file.
		Assert.DoesNotContain("\"r", File.ReadAllText(InFolder(dir, "facebook_user.json")).Split("apprequests")[1]);
		Assert.Empty(Play.Errors);
	}

	// A request of a kind this version does not know (one from a newer version) leaves the others readable.
	[Fact]
	public void ARequestOfAnUnknownKindLeavesTheOthersToAccept() {
		string dir = Returning(lives: 3);
		FacebookUser(dir, "token100", Request("r1", "GrantCoins", 1), Request("r2", "GrantLife", 1));
		File.WriteAllText(InFolder(dir, "facebook_session.json"), "{}");
		Play.Start(dataDir: dir);
		// Only the GrantLife request counts; the unknown GrantCoins kind is skipped without
		// blocking it.
		Assert.Equal(1, MessageManager.instance.GetIncomingMessageCount());
	}

	[Fact]
	public void AReturningPlayersMessagesOpenOverTheMapAtStart() {
		string dir = Returning(lives: 2);
		FacebookUser(dir, "token100", Request("r1", "GrantLife", 1), Request("r2", "RequestLife", 1));
		File.WriteAllText(InFolder(dir, "facebook_session.json"), "{}");
		// The kept session logs the player in at start, and the messages dialog opens over the
		// map.
		Assert.Contains("dialogs: MessageCenterDialog", Play.Start(dataDir: dir));
		EngineDriver.RunFrames(60);
		Play.Do("press selectAllButton");
		Play.Do("press acceptButton");
		// The one accepted gift raises lives from 2 to 3.
		Assert.Equal(3, LifeManager.instance.GetLifeCount());
	}

	[Fact]
	public void AfterTheDailyAcceptLimitGiftsOfThatTypeAreHidden() {
		// A registry entry for today with GrantLife:25 marks the daily accept limit as reached.
		string dir = Returning(lives: 3, registry: ",\"MessageLimitAccepted\":\"" + DateTime.Today.ToString("yyyy-MM-dd") + "|GrantLife:25\"");
		FacebookUser(dir, "token100", Request("r1", "GrantLife", 1));
		Play.Start(dataDir: dir);
		LogIn();
		Play.Do("press messagesButton");
		EngineDriver.RunFrames(60);
		// The gift still counts as incoming but is filtered out of the list, and no row is shown.
		Assert.Empty(MessageManager.instance.GetFilteredMessages());
		Assert.Equal(1, MessageManager.instance.GetIncomingMessageCount());
		Assert.Null(Play.Get<MessageCenterRow>());
	}

	[Fact]
	public void PausingSchedulesLivesNotificationsOnlyWhenThePreferenceIsOn() {
		Play.Start(dataDir: Returning(lives: 0));
		Play.Do("pause");
		// With the preference off, pausing schedules nothing in category "6". Once the checkbox is
		// set, pausing schedules three, and resuming removes them again.
		Assert.DoesNotContain(AndroidJavaClass.ScheduledNotifications, n => n.category == "6");
		Play.Do("resume");
		Play.Do("set livesNotificationCheckbox true");
		Play.Do("pause");
		Assert.Equal(3, AndroidJavaClass.ScheduledNotifications.FindAll(n => n.category == "6").Count);
		Play.Do("resume");
		Assert.DoesNotContain(AndroidJavaClass.ScheduledNotifications, n => n.category == "6");
	}

	[Fact]
	public void MetricsEventsAreRecordedUntilUsageSharingIsTurnedOff() {
		string dir = Returning();
		Play.Start(dataDir: dir);
		string log = InFolder(dir, "tracking.log");
		// Starting writes this event to tracking.log while usage sharing is on.
		Assert.Contains("\"eventType\":\"2646\"", File.ReadAllText(log));
		Settings();
		Play.Do("press usageSharingButton");
		Play.Do("press yesButton");
		// The log length after sharing is turned off. Neither a scene load nor a new start may add
		// to it.
		long length = new FileInfo(log).Length;
		Play.Do("load metamap");
		Play.Start(dataDir: dir);
		Assert.Equal(length, new FileInfo(log).Length);
	}

	[Fact]
	public void WithNoAdAvailableTheLifeBankOffersNoVideoAndThePromoBlocksNothing() {
		string dir = Returning(lives: 0);
		// With no lives left, the start opens the life bank.
		string screen = Play.Start(dataDir: dir);
		Assert.Contains("GUILifeBankDialog", screen);
		// With no ad available, the video offer button is absent and the missing video is logged.
		Assert.Null(Play.Get<AdsPopUpButton>());
		Assert.Contains("no_video_available", File.ReadAllText(InFolder(dir, "tracking.log")));
		Assert.False(DraperManager.instance.nativeAdInputBlocker.activeSelf);
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void AMinimumVersionAboveTheInstalledOneOpensTheUpdateLink() {
		string dir = Returning();
		// A minimum version of 99.0 is above the installed one, so the update link must open.
		ServerTunables(dir, "\"appMinVersion_android\":\"99.0\",\"appUpdateURL_row\":\"https://store.example/game\"");
		using (var server = new Server()) server.Start(dir);
		// The appended "\n" makes the match require the link to end a line of the screen print.
		Assert.Contains("opened: https://store.example/game\n", Play.Do("screen") + "\n");
	}

	[Fact]
	public void WinningAMapLevelPostsItsChaptersAchievementsToTheSignedInGameService() {
		Play.Start(dataDir: Returning());
		// Opens level000 from the map and passes its instructions before aiming.
		Play.Do("press node_level000/unlockedSprite");
		Play.Do("press playButton");
		Play.Do("press button"); // the first level's instructions
		Assert.True(EngineDriver.RunUntil(() => Managers.boardManager.state == BoardManager.State.ReadyToShoot, 600));
		string screen = "";
		// Tries up to fifteen aim angles in turn, shooting only while the board is ready. The
		// screen keeps the print after the last shot.
		foreach (int angle in new[] { 0, -15, 15, -30, 30, -45, 45, -8, 8, -22, 22, -38, 38, -4, 4 })
			if (Managers.boardManager.state == BoardManager.State.ReadyToShoot) { Play.Do("aim " + angle); Play.Do("tap"); screen = Play.Do("wait"); }
		Assert.Contains("GUIPostLevelDialog", screen);
		// level000 is the first chapter's: 3 of its 30 stars, 1 of its 4 levels with three stars, its boss not beaten.
		Assert.Contains("achievements: LifeBeginsAt30 10%, ItsFullOfStars 25%", screen);
		// One posting for each of the two achievements in the screen print.
		Assert.Equal(2, AndroidJavaClass.PostedAchievements.Count);
		Assert.Empty(Play.Errors);
	}

	// The server stand-in writes on its own thread: a file not yet (or being) written reads as empty.
	static string ReadWhenWritten(string path) {
		// Returns "" on an IOException, so polling loops try again on a later frame.
		try { return File.ReadAllText(path); } catch (IOException) { return ""; }
	}
}
