/*
 * Reads and writes the legacy save, PersistedData as XML in persistedData.xml. PersistedDataManager
 * only loads it to migrate an old save to the JSON one, then deletes it.
 */
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class XMLDataPersistor : IDataPersistor
{
	public PersistedData data;

	private static string FilePath
	{
		get { return Application.persistentDataPath + "/persistedData.xml"; }
	}

	public bool Save()
	{
		try
		{
			using (StreamWriter sw = new StreamWriter(FilePath))
			{
				new XmlSerializer(typeof(PersistedData)).Serialize(sw, data);
				return true;
			}
		}
		catch (System.Exception e)
		{
			PDebug.LogError("Error while saving the xml save file: " + e.Message);
		}
		return false;
	}

	public bool Load()
	{
		data = null;
		if (!File.Exists(FilePath))
		{
			return false;
		}

		try
		{
			using (StreamReader sr = new StreamReader(FilePath))
			{
				data = (PersistedData)new XmlSerializer(typeof(PersistedData)).Deserialize(sr);
				return data != null;
			}
		}
		catch (System.Exception e)
		{
			PDebug.LogError("Error while loading the xml save file: " + e.Message);
		}
		return false;
	}

	public void Delete()
	{
		File.Delete(FilePath);
	}
}
