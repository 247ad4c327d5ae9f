/*
 * Stores strings as files named by key under a cache folder in persistent data, and reads them
 * back only while they are fresh; every failure is logged and swallowed.
 */
using System;
using System.IO;
using UnityEngine;

public class LocalFileCache
{
	public static void ClearCache()
	{
		try
		{
			// Deleting a folder that does not exist also throws, so clearing an absent cache logs
			// an error.
			Directory.Delete(LocalFileCache.CacheDirectory, true);
		}
		catch
		{
			PDebug.LogError("Failed to clear cache directory");
		}
	}

	public static void Store(string key, string data)
	{
		string path = LocalFileCache.CacheDirectory + key;
		try
		{
			if (!Directory.Exists(LocalFileCache.CacheDirectory))
			{
				Directory.CreateDirectory(LocalFileCache.CacheDirectory);
			}
			File.WriteAllText(path, data);
		}
		catch
		{
			PDebug.LogError("Failed to store data in cache: " + key);
		}
	}

	public static bool TryLoad(string key, float maxAgeSeconds, out string data)
	{
		data = null;
		bool result = false;
		string path = LocalFileCache.CacheDirectory + key;
		try
		{
			if (File.Exists(path))
			{
				DateTime lastWriteTime = File.GetLastWriteTime(path);
				// Age comes from the file's last write time; for example, with maxAgeSeconds 3600
				// a file written two hours ago is stale and data stays null.
				if ((DateTime.Now - lastWriteTime).TotalSeconds < (double)maxAgeSeconds)
				{
					data = File.ReadAllText(path);
					result = true;
				}
			}
		}
		catch
		{
			PDebug.LogError("Failed to load data from cache: " + key);
		}
		return result;
	}

	private static string CacheDirectory = Application.persistentDataPath + "/peggleMobileCache/";
}
