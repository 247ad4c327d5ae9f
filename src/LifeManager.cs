/*
 * Manages lives whose count and next-life UTC time are kept in PersistedDataManager, reached
 * through a lazily created singleton. The maximum combines a server tunable, an A/B adjustment and
 * a Facebook login reward, and the refill interval is held in seconds. Lives regenerate lazily:
 * each call to CheckForNextLife credits every interval that has passed since the stored time.
 * AddLives and DecrementLifeCount also reschedule the local notification for when lives will be
 * full.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LifeManager : ABTestable
{
    public const bool EnforceLifeRequirement = true;

    private const string ABTestVariableLifeRechargeAbsolute = "life_recharge";
    private const string ABTestVariableLifeMaxCountRelative = "life_max_count_adjustment";
    /// <summary>
    /// Static and set by ApplyABTestVariables; CalculateMaxLives adds it to the tunable maximum.
    /// </summary>
    private static int _lifeMaxCountAdjustment = 0;

    public const int DefaultMaxLives = 5;
    public const int DefaultLifeRewards = 1;
    public const int DefaultLifeRefillTimeMinutes = 30;

    /// <summary>
    /// Added to the next series' level number in GetMasterHeartExpirationLevel.
    /// </summary>
    private const int MasterHeartExpirationOffset = 2;

    // Quantities are in seconds
    private float _lifeRefillTime;

    private static LifeManager _instance;
    public static LifeManager instance
    {
        get { 
            // Created on first access. The constructor sets the default refill time and schedules
            // the notification.
            if(_instance == null){
                _instance = new LifeManager();
            }
            return _instance; 
        }
    }
    
    PersistedDataManager _persistedDataManager;
    
    private LifeManager(){
        _persistedDataManager = PersistedDataManager.instance;
        CalculateLifeRefillTime(DefaultLifeRefillTimeMinutes);
        UpdateLocalNotification();
    }

    public static int CalculateMaxLives()
    {
        // Example: a tunable maxLives of 5, an adjustment of 0 and a logged-in reward of 2 give 7.
        int maxLives = _lifeMaxCountAdjustment;
        
        if (FacebookManager.GetInstance().IsFBLoggedIn())
        {
            maxLives += GetFBLifeReward();
        }

        return ServerTunablesManager.QueryInt("maxLives", DefaultMaxLives) + maxLives;
    }

    private static int GetFBLifeReward()
    {
        int fbLifeReward = 0;

        FacebookManager fb_mgr = FacebookManager.GetInstance();

        // if it's set, use custom incentivised login value instead of server tunable
        if (fb_mgr.incentivisedLoginEnabled)
        {
            // With incentivised login enabled, the larger of its value and the fbLifeReward
            // tunable (default 1) is used; otherwise the reward is 0.
            fbLifeReward = Math.Max(fb_mgr.incentivisedValue, ServerTunablesManager.QueryInt("fbLifeReward", DefaultLifeRewards));
        }

        return fbLifeReward;
    }

    private void CalculateLifeRefillTime(int minutes)
    {
        // Quantities are in seconds
        _lifeRefillTime = minutes * 60;
    }

    public void ClampLifeCount()
    {
        int lifeCount = _persistedDataManager.GetLifeCount();
        int maxLives = CalculateMaxLives();

        // Rewrites storage only when the count is negative or at or above the maximum, keeping the
        // stored next-life time.
        if (lifeCount < 0 || lifeCount >= maxLives)
        {
            lifeCount = Mathf.Clamp(lifeCount, 0, maxLives);
            DateTime nextLifeTime = _persistedDataManager.GetNextLifeTime();
            _persistedDataManager.RecordLifeData(lifeCount, nextLifeTime);
        }
    }
    
    public int GetLifeCount()
    {
        return _persistedDataManager.GetLifeCount();
    }

    public TimeSpan GetTimeUntilNextLife()
    {
        TimeSpan result;
        DateTime nextLifeTime = _persistedDataManager.GetNextLifeTime();
        DateTime currentTime = DateTime.UtcNow;

        // Returns zero once the next-life time has passed.
        if(currentTime < nextLifeTime)
        {
            result = nextLifeTime - currentTime;
        }
        else
        {
            result = new TimeSpan(0);
        }

        return result;
    }

    public string GetTimeUntilNextLifeString()
    {
        TimeSpan timeUntilNextLife = GetTimeUntilNextLife();

        // A zero wait means the timer has run out, so lives are credited and the wait is
        // recomputed before it is formatted as minutes and seconds.
        if (timeUntilNextLife.Ticks <= 0)
        {
            CheckForNextLife();
            timeUntilNextLife = GetTimeUntilNextLife();
        }

        return string.Format("{0:D2}:{1:D2}", timeUntilNextLife.Minutes, timeUntilNextLife.Seconds);
    }

    public bool CheckForNextLife()
    {
        bool lifeAdded = false;

        int lifeCount = _persistedDataManager.GetLifeCount();
        if(lifeCount < CalculateMaxLives())
        {
            // Nothing happens at or above the maximum, so the stored time is not moved forward
            // while lives are full.
            DateTime nextLifeTime = _persistedDataManager.GetNextLifeTime();
            DateTime currentTime = DateTime.UtcNow;
            if(currentTime >= nextLifeTime)
            {
                float totalSeconds = (float)(currentTime - nextLifeTime).TotalSeconds;
                // Gives one life for reaching the stored time plus one for each full interval
                // after it, and the leftover sets the next time. Example: interval 1800 s and 4000
                // s overdue give 4000 % 1800 = 400, extraLives 1 + 2 = 3, and the next life in
                // 1400 s.
                float timeSinceLastLife = totalSeconds % _lifeRefillTime;

                int extraLives = 1 + (int) (totalSeconds / _lifeRefillTime);
                float nextLifeSecondsAdjustment = _lifeRefillTime - timeSinceLastLife;

                AddLives(extraLives, nextLifeSecondsAdjustment);
                lifeAdded = true;
            }
        }

        return lifeAdded;
    }

    public void AddLives(int deltaLives, float timeUntilNextLife = float.NaN)
    {
        // NaN marks an omitted argument, which means a full refill interval.
        if (float.IsNaN(timeUntilNextLife))
        {
            timeUntilNextLife = _lifeRefillTime;
        }

        int curLives = _persistedDataManager.GetLifeCount();
        // The result is capped at the maximum but not floored here, so negative deltas can lower
        // it. Storage is untouched when the count does not change.
        int newLifeCount = Math.Min(CalculateMaxLives(), curLives + deltaLives);

        if (newLifeCount != curLives)
        {
            DateTime newLifeTime = DateTime.UtcNow.AddSeconds(timeUntilNextLife);
            _persistedDataManager.RecordLifeData(newLifeCount, newLifeTime);
        }

        UpdateLocalNotification();
    }

    public void DecrementLifeCount()
    {
        LevelManager levelManager = SharedManagers.levelManager;
    	string levelName = Application.loadedLevelName;

		// For a series level, completion is judged by the series' final level. A completed level
		// or active unlimited lives costs no life.
		if (levelManager.isLevelInSeries(levelName))
		{
			levelName = levelManager.GetFinalLevelInSeries(levelName);
		}

		if (levelManager.HasCompletedLevel(levelName) ||
			 _persistedDataManager.GetUnlimitedLivesActive())
		{
			return;
		}

		int lifeCount = _persistedDataManager.GetLifeCount();

		DateTime nextLifeTime = _persistedDataManager.GetNextLifeTime();
		// While lives are full the stored next-life time is old, so losing a life from full starts
		// a fresh interval from now.
		if (lifeCount >= CalculateMaxLives())
		{
			nextLifeTime = DateTime.UtcNow.AddSeconds(_lifeRefillTime);
		}

		lifeCount = Math.Max(0, lifeCount - 1);

		_persistedDataManager.RecordLifeData(lifeCount, nextLifeTime);
		UpdateLocalNotification();
	}

    public bool CanPlayLevel(string levelName)
    {
        // Any level with a stored score above 0 stays playable with no lives.
        return _persistedDataManager.GetLifeCount() > 0 ||
               _persistedDataManager.GetLevelMaxScore(levelName) > 0;
    }

	public void UpdateLocalNotification() 
	{
		LocalNotificationManager notificationManager = LocalNotificationManager.GetInstance(); 

		if (notificationManager != null)
		{
		    int maxLivesCount = CalculateMaxLives();
            int curLifeCount = GetLifeCount();

		    if (Preferences.GetPreference("Get full lives notifications") && curLifeCount < maxLivesCount)
            {
                // Full time is the next-life time plus one interval for each life still missing
                // after it. Example: max 5, count 2, interval 1800 s and next life due in 600 s
                // give 600 + 1800 × 2 = 4200 s from now.
                DateTime livesFullTime = _persistedDataManager.GetNextLifeTime().AddSeconds(_lifeRefillTime * (maxLivesCount - (curLifeCount + 1)));
                int secondsFromNow = (int)(livesFullTime - DateTime.UtcNow).TotalSeconds;

                LocalNotificationManager.LocalNotificationData data = null;

                // The category is cancelled before scheduling so only one full-lives notification
                // is pending.
                notificationManager.CancelLocalNotficationCategory((int)LocalNotificationManager.NotificationCategory.LivesFull);
                data = new LocalNotificationManager.AndroidNotificationData(
                    notificationManager.GetLocalizedNotificationText(LocalNotificationManager.NotificationCategory.LivesFull),
                    notificationManager.GetLocalizedNotificationText(LocalNotificationManager.NotificationCategory.LivesFull),
                    notificationManager.GetLocalizedNotificationText(LocalNotificationManager.NotificationCategory.LivesFull),
                    (int)LocalNotificationManager.NotificationCategory.LivesFull,
                    secondsFromNow);

                notificationManager.ScheduleLocalNotification(data, 0);
            }
            else
            {
                // With the preference off or lives already full, any pending full-lives
                // notification is cancelled.
                notificationManager.CancelLocalNotficationCategory((int)LocalNotificationManager.NotificationCategory.LivesFull);
            }
		}
    }

    public string GetABTestResourceID()
    {
        return null;
    }
    
    public void ApplyABTestVariables(Dictionary<string, string> variables)
    {
        string strValue;
        // life_recharge replaces the refill time in minutes, starting from the 30-minute default;
        // life_max_count_adjustment overwrites the static maximum adjustment.
        if (variables.TryGetValue(ABTestVariableLifeRechargeAbsolute, out strValue))
        {
            int lifeRefillTime = DefaultLifeRefillTimeMinutes;
            ABTestManager.TryConvertValueAbsolute(strValue, ref lifeRefillTime, 1);
            CalculateLifeRefillTime(lifeRefillTime);
        }
        if (variables.TryGetValue(ABTestVariableLifeMaxCountRelative, out strValue))
        {
            ABTestManager.TryConvertValueAbsolute(strValue, ref _lifeMaxCountAdjustment, 0);
        }
    }

    public void OnFBInit()
    {
        // If a reward is recorded but the player is no longer logged in, it is taken back before
        // clamping.
        if (FacebookManager.GetInstance().IsFBLoggedIn() == false && _persistedDataManager.GetLifeReward() > 0)
        {
            OnFBLoginChanged(false);
        }
        ClampLifeCount();
    }

    public void OnFBLoginChanged(bool loggedIn)
    {
        // A login grants the reward only when none is recorded, so it is never granted twice. A
        // logout removes whatever was recorded and resets it to 0.
        if (!loggedIn || _persistedDataManager.GetLifeReward() <= 0)
        {
            int deltaLives = 0;
            int newLifeRewardValue = 0;

            if (loggedIn)
            {
                deltaLives = GetFBLifeReward();
                newLifeRewardValue = deltaLives;
            }
            else
            {
                deltaLives = -_persistedDataManager.GetLifeReward();
                newLifeRewardValue = 0;
            }

            AddLives(deltaLives);
            _persistedDataManager.SetLifeReward(newLifeRewardValue);
        }
        ClampLifeCount();
    }

    public int GetMasterHeartExpirationLevel(bool atCrewGate)
    {
        return SharedManagers.levelManager.GetLevelNumberOfNextSeries(atCrewGate) + MasterHeartExpirationOffset;
    }

    public int GetMasterHeartRemainingLevelCount(bool atCrewGate)
    {
        // Example: the next series at level number 6, at a crew gate, gives expiration 8; with an
        // unlocked level number of 5 the result is 8 − 5 − 2 = 1.
        int CrewGateIndexToLevelIndex = atCrewGate ? -2 : -1; // only adjust if at Crew Gate

        return GetMasterHeartExpirationLevel(atCrewGate) - SharedManagers.levelManager.GetUnlockedLevelNumber()
            + CrewGateIndexToLevelIndex;
    }
}
