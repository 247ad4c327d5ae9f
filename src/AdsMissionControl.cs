/*
 * Decides whether a rewarded ad may be offered at three points in play, picks a weighted random
 * reward and grants it. Settings come from game data tunables, loaded lazily by SetupParams on the
 * first ShouldShowAds or GetRandomRewardType call, or from A/B test variables pushed through
 * ApplyABTestVariables once Start has registered this object. Each location has a turn counter
 * that ShouldShowAds spends and ResetCap refills. The life bank counter also refills on a timer
 * checked in Update and is kept in the registry across sessions. Reward weights are stored as
 * running totals in possibilities, which GetRandomRewardType searches.
 */
using UnityEngine;
using System.Collections.Generic;

public class AdsMissionControl : MonoBehaviour, ABTestable
{
	public enum AdsServingLocation
	{
		PointOfLose,
		PreLevelStart,
		LifeBankDialog
	}

    public enum AdsRewardType
    {
        ExtraBalls,
        ExtraGreenPegs,
        SuperGuide,
        RingOfFire,
        ExtraPurplePegs,
        RainbowBall,
        ExtraLives,
        TimeBombExtender,
		EggNet,
		CreditBjorn,
		CreditJimmy,
		CreditPearl,
		CreditKablooey,
		CreditBatrina,
		CreditShelldon,
		CreditRoxy,
		CreditBuddy,
		CreditBee,
        CreditTula,
		RockIt,
		ExtraBallsBoost,
		totalNum
    }

	private const string ADS_ENABLED_KEY 			= "AdsEnabled";
	private const string ADS_POL_LEVEL_KEY 			= "POLLevel";
	private const string ADS_PRE_LEVEL_KEY 			= "PreLvlLevel";
	private const string ADS_LIFE_LEVEL_KEY 		= "LifeBankLevel";

	private const string ADS_EXTRABALLS_POSSIBILITY_KEY = "prob_extraBalls";
	private const string ADS_GREENPEGS_POSSIBILITY_KEY	= "prob_extraGreen";
	private const string ADS_SUPERGUIDE_POSSIBILITY_KEY	= "prob_superGuide";
	private const string ADS_RINGOFFIRE_POSSIBILITY_KEY	= "prob_ringOfFire";

	private const string ADS_TURNCAP_PRELEVEL		= "truncap_preLvl";
	private const string ADS_TURNCAP_POL			= "turncap_pol";
	private const string ADS_TURNCAP_LIFE			= "turncap_life";
	private const string ADS_TIMECAP_LIFE			= "timecap_life";

	private bool adsEnabled = true;
	private string polLevel = "level010";
	private string lifeLevel = "level010";
	private string preLevelLevel = "level010";
	private bool sstInitialized = false;
	/// <summary>
	/// Each turn cap is how many times ShouldShowAds may return true for its location before
	/// ResetCap refills the matching turn counter; lifeTimeCap is the life bank refill period in
	/// seconds.
	/// </summary>
	private int preLvlTurnCap = 2;
	private int preLvlTurn;
	private int polTurnCap = 2;
	private int polTurn;
	private int lifeTurnCap = 3;
	private int lifeTurn;
	private int lifeTimeCap = 1800;

	/// <summary>
	/// Cumulative reward weights indexed by AdsRewardType: entry i holds the sum of weights 0..i
	/// and maxSeed holds the total, so with the default weight of 25 for all 21 types the entries
	/// are 25, 50, ... 525.
	/// </summary>
	private int[] possibilities;
	private int maxSeed;

	private readonly object syncLock = new object();

	/// <summary>
	/// Whole seconds since the Unix epoch in UTC, with the fraction dropped by the cast; used to
	/// schedule and test the life bank refill.
	/// </summary>
	public long GetTimestampInSeconds()
	{
		return (long)System.DateTime.UtcNow.Subtract(new System.DateTime(1970,1,1)).TotalSeconds;
	}

	/// <summary>
	/// Refills one location's turn counter to its cap. For the life bank it also schedules the next
	/// refill lifeTimeCap seconds ahead and writes both the time and the counter to the registry,
	/// so Start can restore them next session.
	/// </summary>
	public void ResetCap(AdsServingLocation location)
	{
		switch (location)
		{
		case AdsServingLocation.LifeBankDialog:
			lifeTurn = lifeTurnCap;
			nextLifeTime = GetTimestampInSeconds() + lifeTimeCap;
			Platform.WriteDataToRegistry ("AdsTimeCap", nextLifeTime.ToString ());
			Platform.WriteDataToRegistry ("AdsTurnCap", lifeTurn.ToString ());
			break;
		case AdsServingLocation.PointOfLose:
			polTurn = polTurnCap;
			break;
		case AdsServingLocation.PreLevelStart:
			preLvlTurn = preLvlTurnCap;
			break;
		}
	}

	/// <summary>
	/// Answers whether an ad may be offered at a location and, when it may, spends one turn. The
	/// location's level string is lower-cased and must name an unlocked level; point-of-lose and
	/// life bank also require that the matching purchase has not been bought.
	/// </summary>
	public bool ShouldShowAds(AdsServingLocation location)
	{
		SetupParams();

		string levelStr = string.Empty;
		switch (location)
		{
		case AdsServingLocation.PointOfLose:
			levelStr = polLevel;
			break;
		case AdsServingLocation.LifeBankDialog:
			levelStr = lifeLevel;
			break;
		case AdsServingLocation.PreLevelStart:
			levelStr = preLevelLevel;
			break;
		}

		if (adsEnabled && !string.IsNullOrEmpty(levelStr))
		{
			levelStr = levelStr.ToLower();

			bool levelUnlocked = !PersistedDataManager.instance.IsLevelLocked(levelStr);

			if (location == AdsServingLocation.PointOfLose)
			{
				// The post-decrement runs only when the earlier terms are true, so a turn is spent
				// only when the player otherwise qualifies. With a cap of 2, calls return true,
				// true, false, and the counter keeps dropping below zero until ResetCap.
				bool should = levelUnlocked && !PersistedDataManager.instance.GetBoughtPOLPurchase() && polTurn-- > 0;
				return should;
			}
			else if (location == AdsServingLocation.LifeBankDialog)
			{
				bool should = levelUnlocked && !PersistedDataManager.instance.GetBoughtLifePacks() && lifeTurn-- > 0;
				// The life bank counter is saved after each check so the remaining turns survive a
				// restart.
				Platform.WriteDataToRegistry ("AdsTurnCap", lifeTurn.ToString ());
				return should;
			}
			// Pre-level start has no purchase check, only the unlocked level and its turn counter.
			return levelUnlocked && preLvlTurn-- > 0;
		}
		return false;
	}

	/// <summary>
	/// Draws a seed in [0, maxSeed) and returns the first type whose running total exceeds it. With
	/// all weights at 25, seed 60 passes 25 and 50 and stops at 75, giving index 2, SuperGuide. If
	/// maxSeed is 0 the seed is 0, no entry exceeds it and ExtraBalls is returned.
	/// </summary>
	public AdsRewardType GetRandomRewardType()
	{
		SetupParams();

		int seed = Random.Range(0, maxSeed);

		int index = 0;
		for (int i = 0; i < possibilities.Length; ++i)
		{
			if (seed < possibilities[i])
			{
				index = i;
				break;
			}
		}

		return (AdsRewardType)index;
	}

	public void NotifyAdIsPlaying(bool playing)
	{

	}

	/// <summary>
	/// Runs at most once per sstInitialized flag: it is skipped after it has run or after
	/// ApplyABTestVariables received variables. It needs possibilities to have been allocated by
	/// Start.
	/// </summary>
	private void SetupParams()
	{
		if (!sstInitialized && GameDataTunables.IsGameDataTunablesEnabled())
		{
			sstInitialized = true;
			Dictionary<string, string> free2play = GameDataTunables.GetEA2Settings();
			if (free2play != null)
			{
				// A value that fails to parse still overwrites its field, since TryParse writes
				// false or 0 to its out argument.
				if (free2play.ContainsKey(ADS_ENABLED_KEY))
					bool.TryParse(free2play[ADS_ENABLED_KEY], out adsEnabled);

				if (free2play.ContainsKey(ADS_LIFE_LEVEL_KEY))
					lifeLevel = free2play[ADS_LIFE_LEVEL_KEY];

				if (free2play.ContainsKey(ADS_POL_LEVEL_KEY))
					polLevel = free2play[ADS_POL_LEVEL_KEY];

				if (free2play.ContainsKey(ADS_PRE_LEVEL_KEY))
					preLevelLevel = free2play[ADS_PRE_LEVEL_KEY];

				// All weights return to 25 before the configured ones are applied, so the
				// dictionary only overrides ExtraBalls, ExtraGreenPegs, SuperGuide and RingOfFire.
				for (int i = 0; i < possibilities.Length; ++i)
					possibilities[i] = 25;

				if (free2play.ContainsKey(ADS_EXTRABALLS_POSSIBILITY_KEY))
					int.TryParse(free2play[ADS_EXTRABALLS_POSSIBILITY_KEY], out possibilities[0]);

				if (free2play.ContainsKey(ADS_RINGOFFIRE_POSSIBILITY_KEY))
					int.TryParse(free2play[ADS_RINGOFFIRE_POSSIBILITY_KEY], out possibilities[3]);

				if (free2play.ContainsKey(ADS_GREENPEGS_POSSIBILITY_KEY))
					int.TryParse(free2play[ADS_GREENPEGS_POSSIBILITY_KEY], out possibilities[1]);

				if (free2play.ContainsKey(ADS_SUPERGUIDE_POSSIBILITY_KEY))
					int.TryParse(free2play[ADS_SUPERGUIDE_POSSIBILITY_KEY], out possibilities[2]);

				// Turns the per-type weights into running totals; weights 10, 20, 25 give entries
				// 10, 30, 55 for those first three.
				maxSeed = 0;
				for (int i = 0; i < possibilities.Length; ++i)
				{
					maxSeed += possibilities[i];
					possibilities[i] = maxSeed;
				}

				// The new caps are stored but not applied to the current counters; they take
				// effect at the next ResetCap.
				if (free2play.ContainsKey(ADS_TIMECAP_LIFE))
					int.TryParse(free2play[ADS_TIMECAP_LIFE], out lifeTimeCap);

				if(free2play.ContainsKey(ADS_TURNCAP_LIFE))
					int.TryParse(free2play[ADS_TURNCAP_LIFE], out lifeTurnCap);

				if(free2play.ContainsKey(ADS_TURNCAP_POL))
					int.TryParse (free2play [ADS_TURNCAP_POL], out polTurnCap);

				if(free2play.ContainsKey(ADS_TURNCAP_PRELEVEL))
					int.TryParse (free2play [ADS_TURNCAP_PRELEVEL], out preLvlTurnCap);
			}
		}
	}

	void Start ()
	{
		SharedManagers.abTestManager.RegisterTestable(this);

		// One slot per reward type, sized by the totalNum sentinel.
		possibilities = new int[(int)AdsRewardType.totalNum];
		maxSeed = 0;
		for (int i = 0; i < possibilities.Length; ++i)
		{
			maxSeed += 25;
			possibilities[i] = maxSeed;
		}



		// Point-of-lose and pre-level counters start full on every launch; only the life bank
		// state is restored from the registry.
		ResetCap (AdsServingLocation.PointOfLose);
		ResetCap (AdsServingLocation.PreLevelStart);
		string data = Platform.ReadDataFromRegistry ("AdsTimeCap");
		// With no saved time, nextLifeTime stays -1 and lifeTurn 0, so the first Update finds the
		// time passed and calls ResetCap, which fills the counter and saves both values.
		if (data != null) {
			long parseLong;
			bool success = long.TryParse (data, out parseLong);
			if (success) {
				nextLifeTime = parseLong;
			}
			data = Platform.ReadDataFromRegistry ("AdsTurnCap", "3");
			// The turn count is read only when a time was saved; an unparsable value leaves
			// lifeTurn at 0.
			int.TryParse (data, out lifeTurn);
		}
	}

	void OnDestroy()
	{
		SharedManagers.abTestManager.UnregisterTestable(this);
	}

	private long nextLifeTime = -1;

	void Update ()
	{
		lock (syncLock)
		{

		}
		// Once the scheduled time passes, the life bank counter refills and the next refill is
		// scheduled lifeTimeCap seconds later.
		if (GetTimestampInSeconds() > nextLifeTime) {
			ResetCap (AdsServingLocation.LifeBankDialog);
		}
	}

	public void OnApplicationPause(bool pauseStatus)
	{
		
	}

    /// <summary>
    /// Applies a reward and works only while the level managers are initialized; credit types fall
    /// through to TryAwardMasterCredit.
    /// </summary>
    public void GrantReward(AdsRewardType type, int amount)
    {
        if (!Managers.InstanceInitialized())
        {
            Debug.LogError("GrantReward can only be used within levels");
            return;
        }

        switch (type)
        {
        case AdsRewardType.ExtraBalls:
            Managers.boardManager.AlterBallCount(amount);
            // Extra balls change both the board's count and the shooter's remaining balls, with
            // one increment per ball granted.
            Shooter shooter = Managers.objectRegistry.primaryShooter;
            for (int i = 0; i < amount; ++i)
            {
                shooter.IncrementRemainingBalls();
            }
            break;
        case AdsRewardType.ExtraGreenPegs:
            SharedManagers.boostManager.GrantBoosts(Boost.BoostType.ExtraGreenPegs, amount);
            break;
        case AdsRewardType.SuperGuide:
            SharedManagers.boostManager.GrantBoosts(Boost.BoostType.SuperGuide, amount);
            break;
        case AdsRewardType.RingOfFire:
            SharedManagers.boostManager.GrantBoosts(Boost.BoostType.RingOfFire, amount);
            break;
        case AdsRewardType.ExtraPurplePegs:
            SharedManagers.boostManager.GrantBoosts(Boost.BoostType.ExtraPurplePegs, amount);
            break;
        case AdsRewardType.RainbowBall:
                SharedManagers.boostManager.GrantBoosts(Boost.BoostType.RainbowBall, amount);
                break;
        case AdsRewardType.ExtraLives:
            LifeManager.instance.AddLives(amount, float.NaN);
            break;
        case AdsRewardType.TimeBombExtender:
            SharedManagers.boostManager.GrantBoosts(Boost.BoostType.TimeBombExtender, amount);
            break;
        case AdsRewardType.EggNet:
            SharedManagers.boostManager.GrantBoosts(Boost.BoostType.EggNet, amount);
            break;
        case AdsRewardType.RockIt:
            SharedManagers.boostManager.GrantBoosts (Boost.BoostType.RockIt, amount);
            break;
        case AdsRewardType.ExtraBallsBoost:
            // ExtraBallsBoost grants the boost item, unlike ExtraBalls, which adds balls to the
            // current board.
            SharedManagers.boostManager.GrantBoosts(Boost.BoostType.ExtraBalls, amount);
            break;
        default:
            TryAwardMasterCredit(type, amount);
            break;
        }
    }

	/// <summary>
	/// Maps a credit reward type to its store item, adds amount to that item under the Credits
	/// inventory, then saves. Any other type leaves id at Unknown, so the inventory is unchanged.
	/// </summary>
	public void TryAwardMasterCredit(AdsRewardType type, int amount)
    {
        PersistedDataManager persistedData = PersistedDataManager.instance;

        StoreItemID id = StoreItemID.Unknown;
        switch (type)
        {
            case AdsRewardType.CreditBjorn:
                id = StoreItemID.CreditBjorn;
                break;
            case AdsRewardType.CreditJimmy:
                id = StoreItemID.CreditJimmy;
                break;
            case AdsRewardType.CreditPearl:
                id = StoreItemID.CreditPearl;
                break;
            case AdsRewardType.CreditKablooey:
                id = StoreItemID.CreditKablooey;
                break;
            case AdsRewardType.CreditBatrina:
                id = StoreItemID.CreditBatrina;
                break;
            case AdsRewardType.CreditShelldon:
                id = StoreItemID.CreditShelldon;
                break;
            case AdsRewardType.CreditRoxy:
                id = StoreItemID.CreditRoxy;
                break;
            case AdsRewardType.CreditBuddy:
                id = StoreItemID.CreditBuddy;
                break;
            case AdsRewardType.CreditBee:
                id = StoreItemID.CreditBee;
                break;
            case AdsRewardType.CreditTula:
                id = StoreItemID.CreditTula;
                break;
        }

        if (id != StoreItemID.Unknown)
        {
            persistedData.ModifyInventoryItemCount("Credits", id.ToString(), amount);
            persistedData.Save();
        }
    }

	/// <summary>
	/// Returns the localized master name for a credit reward type, or null for any non-credit type.
	/// </summary>
	public string TryGetMasterNameFromRewardType(AdsRewardType type)
	{
		switch(type)
		{
		case AdsRewardType.CreditBjorn:
			return SharedManagers.localizationManager.GetLocalizedString("MasterNameBjorn");
		case AdsRewardType.CreditJimmy:
			return SharedManagers.localizationManager.GetLocalizedString("MasterNameJimmy");
		case AdsRewardType.CreditPearl:
			return SharedManagers.localizationManager.GetLocalizedString("MasterNameShirley");
		case AdsRewardType.CreditKablooey:
			return SharedManagers.localizationManager.GetLocalizedString("MasterNameBlue");
		case AdsRewardType.CreditBatrina:
			return SharedManagers.localizationManager.GetLocalizedString("MasterNameBat");
		case AdsRewardType.CreditShelldon:
			return SharedManagers.localizationManager.GetLocalizedString("MasterNameShelldon");
		case AdsRewardType.CreditRoxy:
			return SharedManagers.localizationManager.GetLocalizedString("MasterNameRoxy");
		case AdsRewardType.CreditBuddy:
			return SharedManagers.localizationManager.GetLocalizedString("MasterNameBuddy");
		case AdsRewardType.CreditBee:
			return SharedManagers.localizationManager.GetLocalizedString("MasterNamePhoebee");
		case AdsRewardType.CreditTula:
			return SharedManagers.localizationManager.GetLocalizedString("MasterNameTula");
		default:
			return null;
		}
	}

	public string GetABTestResourceID()
	{
		return "abtest_ads";
	}

	/// <summary>
	/// Applies A/B test values. Weights reset to 25 and then the four weighted types take any
	/// supplied values, level strings are replaced directly, and new point-of-lose or pre-level
	/// caps refill their counters at once.
	/// </summary>
	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		for (int i = 0; i < possibilities.Length; ++i)
		{
			possibilities[i] = 25;
		}

		bool changedLifeBankCaps = false;
		foreach (var kvp in variables)
		{
			var key = kvp.Key;
			var value = kvp.Value;
			switch (key)
			{
				case ADS_POL_LEVEL_KEY: polLevel = value; break;
				case ADS_PRE_LEVEL_KEY: preLevelLevel = value; break;
				case ADS_LIFE_LEVEL_KEY: lifeLevel = value; break;

				case ADS_EXTRABALLS_POSSIBILITY_KEY: ABTestManager.TryConvertValueAbsolute(value, ref possibilities[(int)AdsRewardType.ExtraBalls], 0); break;
				case ADS_GREENPEGS_POSSIBILITY_KEY: ABTestManager.TryConvertValueAbsolute(value, ref possibilities[(int)AdsRewardType.ExtraGreenPegs], 0); break;
				case ADS_SUPERGUIDE_POSSIBILITY_KEY: ABTestManager.TryConvertValueAbsolute(value, ref possibilities[(int)AdsRewardType.SuperGuide], 0); break;
				case ADS_RINGOFFIRE_POSSIBILITY_KEY: ABTestManager.TryConvertValueAbsolute(value, ref possibilities[(int)AdsRewardType.RingOfFire], 0); break;

				case ADS_TURNCAP_POL: ABTestManager.TryConvertValueAbsolute(value, ref polTurnCap, 1); ResetCap(AdsServingLocation.PointOfLose);break;
				case ADS_TURNCAP_LIFE: changedLifeBankCaps = true; ABTestManager.TryConvertValueAbsolute(value, ref lifeTurnCap, 1); break;
				case ADS_TURNCAP_PRELEVEL: ABTestManager.TryConvertValueAbsolute(value, ref preLvlTurnCap, 1); ResetCap(AdsServingLocation.PreLevelStart); break;
				case ADS_TIMECAP_LIFE: changedLifeBankCaps = true;ABTestManager.TryConvertValueAbsolute(value, ref lifeTimeCap, 1); break;
			}
		}

		// New life bank caps refill the counter now only when no refill time has been set;
		// otherwise they apply at the next timed refill in Update.
		if (changedLifeBankCaps && nextLifeTime <= 0)
			ResetCap (AdsServingLocation.LifeBankDialog);

		maxSeed = 0;
		for (int i = 0; i < possibilities.Length; ++i)
		{
			maxSeed += possibilities[i];
			possibilities[i] = maxSeed;
		}

		// A non-empty set of variables marks setup as done, so SetupParams will no longer
		// overwrite these values with tunables.
		if (variables != null && variables.Count > 0) sstInitialized = true;
	}
}
