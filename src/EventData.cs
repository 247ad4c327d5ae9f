/*
 * Holds one event's schedule and content parsed from tunables, plus the time rules that decide
 * when it is open and which daily puzzle is today's. LoadData fills the fields through
 * EventManager's static parsers. The queries combine DateTime.Now with the active event and opt-in
 * date kept by PersistedDataManager, so answers change as the clock moves or the player opts in.
 * An opted-in event runs one puzzle per 24 hours from the opt-in moment, and UpdateNotifications
 * schedules local notifications from the same dates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventData
{
	private const string IconNameKey = "iconName";
	private const string BeginOptInKey = "beginOptIn";
	private const string EndOptInKey = "endOptIn";
	private const string PuzzlesNeededForMaxRewardKey = "puzzlesNeededForMaxReward";
	private const string MaxRewardContentsKey = "maxRewardContents";
	private const string PuzzlesKey = "puzzles";

	private const string EventNameStringIdKey = "nameStringId";	

	/// <summary>
	/// Notices fire 9 hours into a day: puzzle unlocks land at 09:01 local time, and the available
	/// notice nine hours after beginOptIn.
	/// </summary>
	private const int DailyNotificationOffsetHours = 9;
	private const int PuzzleNotificationOffsetMinutes = 1;
	private const int EventExpiringNotificationOffsetDays = 5;
	private const int ScheduleNowOffsetSeconds = 3;

	public string name;

	public string iconName;
	public DateTime beginOptIn;
	public DateTime endOptIn;
	public int puzzlesNeededForMaxReward;
	public MTXBundleItem[] maxRewardContents;
	public List<EventPuzzleData> puzzles;
	public string eventTitleTextId;

	public bool LoadData(string name, Dictionary<string, object> data)
	{
		// Because && short-circuits, each required field is parsed only while all earlier ones
		// succeeded; after the first failure the rest keep their defaults.
		bool result = true;

		this.name = name;
		
		result = result && EventManager.TryGetString(IconNameKey, data, out this.iconName);
		result = result && EventManager.TryGetDayTime(BeginOptInKey, data, out this.beginOptIn);
		result = result && EventManager.TryGetDayTime(EndOptInKey, data, out this.endOptIn);
		result = result && EventManager.TryGetInt(PuzzlesNeededForMaxRewardKey, data, out this.puzzlesNeededForMaxReward);
		result = result && EventManager.TryGetBundleItemArray(MaxRewardContentsKey, data, out this.maxRewardContents);
		// The title string id is optional: a miss neither logs nor changes the result.
		EventManager.TryGetString(EventNameStringIdKey, data, out this.eventTitleTextId, true);

		object puzzlesObj = null;
		// If an earlier field failed, this lookup is skipped too, puzzlesObj stays null and the
		// no-puzzles error below is logged as well.
		result = result && data.TryGetValue(PuzzlesKey, out puzzlesObj);

		List<object> puzzlesList = puzzlesObj as List<object>;
		if (puzzlesList != null && puzzlesList.Count > 0)
		{
			int size = puzzlesList.Count;
			List<EventPuzzleData> puzzlesData = new List<EventPuzzleData>(size);
			for (int i = 0; i < size; ++i)
			{
				Dictionary<string, object> puzzle = puzzlesList[i] as Dictionary<string, object>;
				EventPuzzleData puzzleData = new EventPuzzleData();
				// Parsing stops at the first entry that is not a dictionary or fails to load; the
				// puzzles before it are kept, but the event is reported invalid.
				if (puzzle == null || !puzzleData.LoadData(puzzle))
				{
					Debug.LogError("Event " + name + " - Invalid day " + i);
					result = false;
					break;
				}
				puzzlesData.Add(puzzleData);
			}
			if (puzzlesData.Count > 0)
			{
				this.puzzles = puzzlesData;
			}
			else
			{
				Debug.LogError("Event " + name + " - no puzzles loaded");
				result = false;
			}
		}
		else
		{
			Debug.LogError("Event " + name + " - no puzzles found");
			result = false;
		}

		return result;
	}

	public bool InTimeWindow()
	{
		DateTime now = DateTime.Now;
		DateTime effectiveEndTime = now;
		PersistedDataManager persistedData = PersistedDataManager.instance;
		string activeEvent = persistedData.GetActiveEvent();
		// Once opted in, the end moves from endOptIn to opt-in plus one day per puzzle. Opting in
		// at 20:00 on the last opt-in day of a 7-puzzle event keeps it open until 20:00 seven days
		// later.
		if(activeEvent == name)
		{
			//if the event has been opted in, than it must end after the last puzzle
			effectiveEndTime = persistedData.GetEventOptInDate().AddDays(this.puzzles.Count);
		}
		else
		{
			effectiveEndTime = endOptIn;
		}
		return now >= beginOptIn && now < effectiveEndTime;
	}

	public bool CanActivate()
	{
		DateTime now = DateTime.Now;

		return now >= beginOptIn && now < endOptIn;
	}

	public int GetTodaysPuzzleIndex()
	{
		int result = -1;
		PersistedDataManager persistedData = PersistedDataManager.instance;
		string activeEvent = persistedData.GetActiveEvent();
		if (activeEvent == this.name)
		{
			DateTime optInDate = persistedData.GetEventOptInDate();
			TimeSpan offset = DateTime.Now - optInDate;
			// Days are whole 24-hour spans from the opt-in moment, not calendar days: 30 hours
			// after opt-in is 1.25 days, truncated to index 1. Outside 0..Count-1, and for any
			// event other than the active one, the result stays -1.
			int day = (int)offset.TotalDays; // 0-based
			if (day >= 0 && day < puzzles.Count)
			{
				result = day;
			}
		}
		return result;
	}

	public EventPuzzleData GetTodaysPuzzle()
	{
		EventPuzzleData result = null;
		int todaysPuzzleIndex = GetTodaysPuzzleIndex();
		if (todaysPuzzleIndex >= 0)
		{
			result = puzzles[todaysPuzzleIndex];
		}
		return result;
	}

	public bool HasCompletedTodaysPuzzle()
	{
		bool hasCompletedTodaysPuzzle = false;
		EventPuzzleData todaysPuzzle = GetTodaysPuzzle();
		if (todaysPuzzle != null)
		{
			hasCompletedTodaysPuzzle = todaysPuzzle.IsCompleted();
		}
		return hasCompletedTodaysPuzzle;
	}

	public int GetCompletedPuzzleCount()
	{
		int count = 0;
		int numPuzzles = puzzles.Count;
		for (int i = 0; i < numPuzzles; ++i)
		{
			if (puzzles[i].IsCompleted())
			{
				count++;
			}
		}
		return count;
	}

	public bool ShouldApplyMaxReward()
	{
		// This is exact equality, so a caller checking right after each new completion sees true
		// on one completion only.
		return GetCompletedPuzzleCount() == puzzlesNeededForMaxReward;
	}

	public bool IsCompleted()
	{
		// Besides the persisted flag, the event counts as completed when it is active and opt-in
		// plus one day per puzzle has passed, or when today is the last puzzle day and that puzzle
		// is won.
		bool result = PersistedDataManager.instance.IsEventCompleted(name);
		if (!result)
		{
			int todaysPuzzleIndex = GetTodaysPuzzleIndex();
			int numPuzzles = puzzles.Count;
			result = todaysPuzzleIndex >= numPuzzles ||
					(todaysPuzzleIndex < 0 && PersistedDataManager.instance.GetActiveEvent() == name &&
					 DateTime.Now >= PersistedDataManager.instance.GetEventOptInDate().AddDays(numPuzzles)) ||
					!(todaysPuzzleIndex != numPuzzles - 1 || !puzzles[todaysPuzzleIndex].IsCompleted());
		}
		return result;
	}

	public void Activate()
	{
		PersistedDataManager.instance.SetActiveEvent(name);
	}

	public void UpdateNotifications()
	{
		LocalNotificationManager lnm = LocalNotificationManager.GetInstance();
		if (lnm != null)
		{
			DateTime now = DateTime.Now;
			PersistedDataManager persistedData = PersistedDataManager.instance;
			string activeEvent = persistedData.GetActiveEvent();
			if (activeEvent == this.name)
			{
				int todaysPuzzleIndex = GetTodaysPuzzleIndex();
				// Schedules one unlock notice per puzzle after today's, i - todaysPuzzleIndex days
				// ahead. With today at index 2 of 5, puzzles 3 and 4 get notices 1 and 2 days out.
				// The loop does not run while the index is -1.
				for (int i = todaysPuzzleIndex + 1, count = puzzles.Count; todaysPuzzleIndex >= 0 && i < count; ++i)
				{
					SchedulePuzzleUnlockedNotification(i - todaysPuzzleIndex, lnm);
				}
			}
			else if (InTimeWindow())
			{
				// When not in event, for available events only schedule event expiring notification
				ScheduleEventExpiringNotification(lnm);
			}
			else if (now < beginOptIn)
			{
				// When not in event, for upcoming events only schedule event available notification
				ScheduleEventAvailableNotification(lnm);
			}
		}
	}

	private void ScheduleEventAvailableNotification(LocalNotificationManager localNotificationManager)
	{
		DateTime date = beginOptIn.AddHours(EventData.DailyNotificationOffsetHours);
		ScheduleNotification(LocalNotificationManager.NotificationCategory.EventAvailable,
											 date, localNotificationManager);
	}

	private void ScheduleEventExpiringNotification(LocalNotificationManager localNotificationManager)
	{
		// The expiring notice is based on beginOptIn plus 5 days and 9 hours, whatever endOptIn
		// is.
		DateTime date = beginOptIn.AddDays(EventData.EventExpiringNotificationOffsetDays).AddHours(EventData.DailyNotificationOffsetHours);
		ScheduleNotification(LocalNotificationManager.NotificationCategory.EventExpiring,
											 date, localNotificationManager);
	}

	private void SchedulePuzzleUnlockedNotification(int daysFromNow, LocalNotificationManager localNotificationManager)
	{
		TimeSpan offset = new TimeSpan(daysFromNow, EventData.DailyNotificationOffsetHours,
										PuzzleNotificationOffsetMinutes, 0);
		DateTime now = DateTime.Now;
		// Counting starts from today's local midnight, so daysFromNow 2 lands at 09:01 two days
		// ahead whatever the current time.
		DateTime time = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0) + offset;
		ScheduleNotification(LocalNotificationManager.NotificationCategory.EventPuzzleUnlocked,
											 time, localNotificationManager);
	}

	private void ScheduleNotification(LocalNotificationManager.NotificationCategory category,
									DateTime scheduleDate, LocalNotificationManager localNotificationManager)
	{
		DateTime now = DateTime.Now;
		// Past dates are dropped, and the remaining delay is passed as whole seconds, truncated.
		if (scheduleDate < now)
		{
			return;
		}
		TimeSpan timeUntilEvent = scheduleDate - now;
		LocalNotificationManager.LocalNotificationData data = localNotificationManager.GenerateNotificationData(
			category,(int)timeUntilEvent.TotalSeconds);
		localNotificationManager.ScheduleLocalNotification(data, 0);
	}
}
