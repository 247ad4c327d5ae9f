/*
 * Limits the message center. The hard filter picks the messages to delete for good: those older
 * than maxMessageAgeDays and, oldest first, those beyond maxMessagesKept. The soft filter hides,
 * without deleting, the messages of a type the player has already accepted maxAcceptedPerDay times
 * today, and shows at most maxMessagesShown. The accepted counts are kept in the platform registry
 * by SaveData and start again each day.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MessageLimitManager : MonoBehaviour
{
	private const string RegistryKey = "MessageLimitAccepted";

	public int maxMessagesShown = 25;
	public int maxMessagesKept = 100;
	public int maxMessageAgeDays = 14;
	public int maxAcceptedPerDay = 25;

	private DateTime _acceptedDay = DateTime.Today;
	private Dictionary<MessageData.RequestType, int> _acceptedToday = new Dictionary<MessageData.RequestType, int>();

	void Awake()
	{
		// Saved as "day|type:count|type:count..."
		string[] saved = (Platform.ReadDataFromRegistry(RegistryKey, string.Empty) ?? string.Empty).Split('|');
		DateTime day;
		if (saved.Length > 0 && DateTime.TryParse(saved[0], out day) && day == DateTime.Today)
		{
			for (int i = 1; i < saved.Length; i++)
			{
				string[] entry = saved[i].Split(':');
				MessageData.RequestType type;
				int count;
				if (entry.Length == 2 && Enum.TryParse(entry[0], out type) && int.TryParse(entry[1], out count))
				{
					_acceptedToday[type] = count;
				}
			}
		}
	}

	/// <summary>
	/// Expects the messages sorted oldest first; returns the ones to delete and leaves the list as it is.
	/// </summary>
	public List<MessageData> ApplyHardMessageFilter(List<MessageData> messages)
	{
		List<MessageData> removed = new List<MessageData>();
		DateTime oldest = DateTime.Now.AddDays(-maxMessageAgeDays);
		int extra = messages.Count - maxMessagesKept;
		for (int i = 0; i < messages.Count; i++)
		{
			if (i < extra || messages[i].sentTime < oldest)
			{
				removed.Add(messages[i]);
			}
		}
		return removed;
	}

	public List<MessageData> ApplySoftMessageFilter(List<MessageData> messages)
	{
		List<MessageData> shown = new List<MessageData>();
		for (int i = 0; i < messages.Count && shown.Count < maxMessagesShown; i++)
		{
			if (GetAcceptedToday(messages[i].requestType) < maxAcceptedPerDay)
			{
				shown.Add(messages[i]);
			}
		}
		return shown;
	}

	public void RecordMessageAccepted(MessageData message)
	{
		_acceptedToday[message.requestType] = GetAcceptedToday(message.requestType) + 1;
	}

	public void SaveData()
	{
		GetAcceptedToday(default(MessageData.RequestType));
		string saved = _acceptedDay.ToString("yyyy-MM-dd");
		foreach (KeyValuePair<MessageData.RequestType, int> entry in _acceptedToday)
		{
			saved += "|" + entry.Key + ":" + entry.Value;
		}
		Platform.WriteDataToRegistry(RegistryKey, saved);
	}

	private int GetAcceptedToday(MessageData.RequestType type)
	{
		if (_acceptedDay != DateTime.Today)
		{
			_acceptedDay = DateTime.Today;
			_acceptedToday.Clear();
		}
		int count;
		_acceptedToday.TryGetValue(type, out count);
		return count;
	}
}
