// The expansion-file start: the sound banks come out of the main OBB (a zip) into the save folder, then the map loads.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// Both tests build a zip holding the four banks, each with the text "bank &lt;name&gt;", and check
/// that identical files appear under the data folder's StreamingAssets and that the map loads
/// without errors.
/// </summary>
public class ObbTests {
	static readonly string[] Banks = { "GlobalData", "GlobalMusic", "GlobalSfx", "Init" };
	const string BankDir = "Audio/GeneratedSoundBanks/Android/";

	// A main expansion file in folder, holding the sound banks the game extracts.
	static string MakeObb(string folder) {
		Directory.CreateDirectory(folder);
		// Entries sit under "assets/", and AssertBanksExtracted finds them under StreamingAssets
		// without that prefix.
		using (ZipArchive zip = ZipFile.Open(Path.Combine(folder, "main.1.game.obb"), ZipArchiveMode.Create))
			foreach (string bank in Banks)
				using (Stream s = zip.CreateEntry("assets/" + BankDir + bank + ".bnk").Open()) s.Write(Encoding.UTF8.GetBytes("bank " + bank));
		return folder;
	}

	static void AssertBanksExtracted() {
		Assert.Equal("metamap", Application.loadedLevelName);
		foreach (string bank in Banks)
			Assert.Equal("bank " + bank, File.ReadAllText(Path.Combine(Play.DataDir, "StreamingAssets", BankDir + bank + ".bnk")));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void ExpansionFileOnTheDeviceIsExtractedAndTheMapLoads() {
		// A fresh folder per run keeps the tests from sharing an expansion file.
		string dir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
		MakeObb(Path.Combine(dir, "obb"));
		Play.Start("obb", dir);
		AssertBanksExtracted();
	}

	[Fact]
	public void MissingExpansionFileIsFetchedByTheDownloadButton() {
		// GAME_OBB_DIR points at an expansion file outside the data folder, so the obb screen
		// opens and the download copies the file into the data folder's obb folder.
		Environment.SetEnvironmentVariable("GAME_OBB_DIR", MakeObb(Path.Combine(Path.GetTempPath(), "gameobb-" + Guid.NewGuid().ToString("N"))));
		try {
			string screen = Play.Start("obb");
			Assert.Equal("obb", Application.loadedLevelName);
			Assert.Contains("needs to download game content", screen);
			Play.Do("gui Start Download!");
			Assert.True(File.Exists(Path.Combine(Play.DataDir, "obb", "main.1.game.obb")));
			AssertBanksExtracted();
		} finally {
			// Cleared in finally so other tests start with no expansion file to fetch.
			Environment.SetEnvironmentVariable("GAME_OBB_DIR", null);
		}
	}
}
