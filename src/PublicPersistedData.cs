/*
 * Converts a player's schema version, highest level played and player ID to and from a flat JSON
 * object, kept under a fixed bucket name. Numbers are written as strings, and Deserialize parses
 * them back from strings.
 */
using System.Collections;
using System.Collections.Generic;

public class PublicPersistedData : Endure.PersistableData
{
	private const string ServerBucketKey = "PublicPersistedData";
	private const string SchemaVersionKey = "schemaVersion";
	private const string MaxLevelPlayedKey = "maxLevelPlayed";
	private const string PlayerFBIDKey = "playerFBID";

	public static int CurrentSchemaVersion = 1;

	/// <summary>
	/// Scratch table shared by all instances. Serialize fills it and clears it after each use, so
	/// the next call's Add does not meet existing keys.
	/// </summary>
	private static Hashtable _dataToSerialize = new Hashtable();

	public int schemaVersion = CurrentSchemaVersion;
	public int maxLevelPlayed;
	public string playerFBID;

	public string getServerBucket()
	{
		return ServerBucketKey;
	}

	public string Serialize()
	{
		_dataToSerialize.Add(SchemaVersionKey, schemaVersion.ToString());
		_dataToSerialize.Add(MaxLevelPlayedKey, maxLevelPlayed.ToString());
		_dataToSerialize.Add(PlayerFBIDKey, playerFBID);

		string json = MiniJSON.Json.Serialize(_dataToSerialize);
		_dataToSerialize.Clear();
		return json;
	}

	public static PublicPersistedData Deserialize(string data)
	{
		PublicPersistedData result = null;

		try
		{
			Dictionary<string, object> values = (Dictionary<string, object>)MiniJSON.Json.Deserialize(data);
			// Values are expected as strings, as Serialize writes them. A missing key, a
			// non-string value or non-numeric text throws, and the caller gets null.
			int parsedSchemaVersion = int.Parse((string)values[SchemaVersionKey]);
			int parsedMaxLevelPlayed = int.Parse((string)values[MaxLevelPlayedKey]);
			string parsedPlayerFBID = (string)values[PlayerFBIDKey];

			result = new PublicPersistedData();
			result.schemaVersion = parsedSchemaVersion;
			result.maxLevelPlayed = parsedMaxLevelPlayed;
			result.playerFBID = parsedPlayerFBID;
		}
		catch
		{
		}

		return result;
	}
}
