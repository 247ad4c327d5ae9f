// Stand-in for the Google Play expansion-file (OBB) downloader, a device service: the device's expansion folder is "obb" under Application.persistentDataPath, and a fetch copies the main.*.obb file into it from the folder that GAME_OBB_DIR names (default Application.persistentDataPath).
using System;
using System.IO;
using UnityEngine;

public interface IGooglePlayObbDownloader
{
	string PublicKey { get; set; }
	string GetExpansionFilePath();
	string GetMainOBBPath();
	void FetchOBB();
}

public static class GooglePlayObbDownloadManager
{
	class Downloader : IGooglePlayObbDownloader
	{
		public string PublicKey { get; set; }

		public string GetExpansionFilePath()
		{
			return Path.Combine(Application.persistentDataPath, "obb");
		}

		static string FindMain(string folder)
		{
			if (!Directory.Exists(folder)) return null;
			string[] files = Directory.GetFiles(folder, "main.*.obb");
			return files.Length > 0 ? files[0] : null;
		}

		public string GetMainOBBPath()
		{
			return FindMain(GetExpansionFilePath());
		}

		public void FetchOBB()
		{
			string source = FindMain(Environment.GetEnvironmentVariable("GAME_OBB_DIR") ?? Application.persistentDataPath);
			if (source == null) {
				Debug.LogWarning("OBB stand-in: no main.*.obb to fetch");
				return;
			}
			Directory.CreateDirectory(GetExpansionFilePath());
			File.Copy(source, Path.Combine(GetExpansionFilePath(), Path.GetFileName(source)), true);
		}
	}

	public static bool IsDownloaderAvailable()
	{
		return true;
	}

	public static IGooglePlayObbDownloader GetGooglePlayObbDownloader()
	{
		return new Downloader();
	}
}
