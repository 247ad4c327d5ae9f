using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class ChapterAchievementsMapping {
	public AchievementsManager.AchievementChapter chapter;
	public string bossLevel;
	#if UNITY_EDITOR
	public UnityEditor.SceneAsset[] levelsToBind; // raw scene objects that can only be used in the editor (no runtime)
	#endif
	public List<string> levels; // string names to be used at runtime
	public AchievementMapping[] achievements;
}

public class AchievementsManager : MonoBehaviour {
	
	public enum Achievement {
		
		Millenial,
		Pentamillenial,
		TenHundredThousand,
		
		BjornBlasted,
		LifeBeginsAt30,
		ItsFullOfStars,
		SlipSlidin,
		FnuriousFnord,
		Blastatic,
		
		Starrific,
		SoManyStars,
		LongLongerLongest,
		FallenFnord,
		DepthCharge,
		
		StarWitness,
		StarLord,
		MajorBlazer,
		FnordsFnailure,
		GnomeGnasher,
		Kablasted,
		
		PlentyOfStars,
		OodlesOfStars,
		TheCrownJewels,
		FlattenedFnord,
		BlastedBat,
		
		RockStar,
		Superstar,
		ItsAllInTheWrist,
		FinishedFnord,
		BlastedByScience,
		Astronomical,
		
		Galactic,
		NothingButNet,
		ForsakenFnord,
		LuckyBlast,
		FullHouse,
		RoyalFlush,
		FiveOfAKind,
		
		FlankedFnord,
		BoomGoesTheBlast,
		Supernova,
		Hypernova,
		SodaSniper,
		FrustratedFnord,
		DynoMight,
		
		MotherLode,
		StrikeItRich,
		LoadsOfStyle,
		FlailingFnord,
		BeeutifulBlast,
		
		SwarmOfStars,
		StarQueen,
		OneBounceFlounce,
		FooledFnord,
		Sunburst,
		Garland,
		Bouquet,
		FullBloom,
		
		FloodedFnord,
		WildCard,
		BeginnersLuck,
		GoingAllIn,
		Jackpot,
		
		FadedFnord,
		Fnuked,
		Fnated,
		Fnordained,
		Fnundamentals,
		FnordsFnortune,
		
		StrategicStrike,
		Spangled,
		Celestial,
		RollerCoaster,
		PeggleMaster,
		
		AllStar,
		
		SecretSpotter,
		IntenseInvestigator,
		SuperSleuth,
	}

	public enum AchievementType {
		LifetimeOrangePegCount,
		ChapterStarCount,
		ChapterStarCompletion,
		LevelStyleShot,
		ChapterStyleShot,
		ChapterBossBattle,
		LifetimeGnomeCount,
		LifetimeStarCount,
		LifetimeSecretPegCount
	}
	
	public enum AchievementChapter {
		Unknown,
		Bjorn,
		Jimmy,
		Pearl,
		Kablooey,
		Batrina,
		Shelldon,
		Warren,
		Roxy,
		Buddy,
		Phoebee,
		Tula,
		Warren2,
		Fnord,
		AllMasters
	}

	public ChapterAchievementsMapping[] chapterAchievements;
	public AchievementMapping[] genericAchievements;

	private List<PendingAchievement> _pendingAchievements = new List<PendingAchievement>();
	private GameServiceCenter.GameCenterCallBackCode _authenticationStatus = GameServiceCenter.GameCenterCallBackCode.ERROR;
	private bool _postingAchievements = false;

	public const string LifetimeOrangePegCountKey = "lifetimeOrangePegCount";
	public const string LifetimeGnomeCountKey = "lifetimeGnomeCount";

	public void AwardLevelAchievements() {
		if (!GameDataTunables.GetAchievementsEnabled()) return;

		// do in-level lifetime tracking
		if (Managers.InstanceInitialized()) {
			PersistedDataManager cache = PersistedDataManager.instance;
			cache.UpdateAchievementsTrackingData(LifetimeOrangePegCountKey, Managers.pegManager.redPegsTouched);
			cache.UpdateAchievementsTrackingData(LifetimeGnomeCountKey, Managers.baddieManager.GetBaddiesDestroyed());
		}

		// process achievements
		ProcessGenericAchievements(false);
		ChapterAchievementsMapping currentChapter = SelectCurrentChapter();
		if (currentChapter != null) {
			ProcessChapterAchievements(currentChapter, true, false);
		}
	}

	public void ProcessGenericAchievements() {
		if (!GameDataTunables.GetAchievementsEnabled()) return;
		ProcessGenericAchievements(true);
	}

	private void ProcessGenericAchievements(bool postAchievements) {
		// handle generic lifetime achievements
		int genericCount = genericAchievements.Length;
		for (int i = 0; i < genericCount; ++i) {
			ProcessAchievement(genericAchievements[i], null, true, false);
		}
		if (postAchievements && _pendingAchievements.Count > 0) {
			PostAchievements();
		}
	}

	private void ProcessChapterAchievements(ChapterAchievementsMapping chapter, bool updateTrackingData, bool backfilling) {
		int achievementCount = chapter.achievements.Length;
		for (int i = 0; i < achievementCount; ++i) {
			ProcessAchievement(chapter.achievements[i], chapter, updateTrackingData, backfilling);
		}
		if (_pendingAchievements.Count > 0) {
			PostAchievements();
		}
	}

	private ChapterAchievementsMapping SelectCurrentChapter() {
		ChapterAchievementsMapping target = null;
		string currentLevel = Application.loadedLevelName;

		int chapterCount = chapterAchievements.Length;
		for (int i = 0; i < chapterCount; ++i) {
			ChapterAchievementsMapping chapter = chapterAchievements[i];
			if (chapter.levels.Contains(currentLevel) || chapter.bossLevel == currentLevel) {
				target = chapter;
				break;
			}
		}

		return target;
	}

	private void ProcessAchievement(AchievementMapping achievement, ChapterAchievementsMapping chapter, bool updateTrackingData, bool backfilling) {
		float percentComplete = 0;
		switch (achievement.type) {
		case AchievementType.LifetimeOrangePegCount:
			percentComplete = ProcessLifetimeOrangePegCount(achievement);
			break;
		case AchievementType.ChapterStarCount:
			percentComplete = ProcessChapterStarCount(achievement, chapter);
			break;
		case AchievementType.ChapterStarCompletion:
			percentComplete = ProcessChapterStarCompletion(achievement, chapter);
			break;
		case AchievementType.LevelStyleShot:
			if (!backfilling) {
				percentComplete = ProcessLevelStyleShot(achievement);
			}
			break;
		case AchievementType.ChapterStyleShot:
			percentComplete = ProcessChapterStyleShot(achievement, chapter, updateTrackingData);
			break;
		case AchievementType.ChapterBossBattle:
			percentComplete = ProcessChapterBossBattle(chapter);
			break;
		case AchievementType.LifetimeGnomeCount:
			percentComplete = ProcessLifetimeGnomeCount(achievement);
			break;
		case AchievementType.LifetimeStarCount:
			percentComplete = ProcessLifetimeStarCount(achievement);
			break;
		case AchievementType.LifetimeSecretPegCount:
			percentComplete = ProcessLifetimeSecretPegCount(achievement);
			break;
		}

		if (percentComplete < 1.0f) { percentComplete = 0; }
		else if (percentComplete > 100.0f) { percentComplete = 100.0f; }

		if (percentComplete > 0) {
			string identifier = achievement.googlePlayIdentifier;
			AddPendingAchievement(identifier, percentComplete);
		}
	}

	private void AddPendingAchievement(string identifier, float percentComplete) {
		PendingAchievement pending = _pendingAchievements.Find(x => x.identifier == identifier);
		if (pending != null) {
			pending.percentComplete = System.Math.Max(pending.percentComplete, percentComplete);
		} else {
			pending = new PendingAchievement(identifier, percentComplete);
			_pendingAchievements.Add(pending);
		}
	}

	private float ProcessLifetimeOrangePegCount(AchievementMapping achievement) {
		// look at lifetime cache
		PersistedDataManager cache = PersistedDataManager.instance;
		int lifetimeCount = cache.GetAchievementsTrackingData(LifetimeOrangePegCountKey);

		float percentComplete = lifetimeCount >= achievement.count ? 100.0f : (float)lifetimeCount / achievement.count * 100.0f;
		return percentComplete;
	}

	private float ProcessChapterStarCount(AchievementMapping achievement, ChapterAchievementsMapping chapter) {
		// look at level cache
		PersistedDataManager cache = PersistedDataManager.instance;
		LevelManager levelManager = SharedManagers.levelManager;
		int starCount = 0;

		int chapterLevelCount = chapter.levels.Count;
		for (int i = 0; i < chapterLevelCount; ++i) {
			string level = chapter.levels[i];
			if (!levelManager.IsBossLevel(level)) {
				starCount += cache.GetLevelMaxStars(chapter.levels[i]);
			}
		}
		 
		float percentComplete = starCount >= achievement.count ? 100.0f : (float)starCount / achievement.count * 100.0f;
		return percentComplete;
	}

	private float ProcessChapterStarCompletion(AchievementMapping achievement, ChapterAchievementsMapping chapter) {
		// look at level cache
		PersistedDataManager cache = PersistedDataManager.instance;
		LevelManager levelManager = SharedManagers.levelManager;
		int completeCount = 0;
		int levelCount = 0;

		int chapterLevelCount = chapter.levels.Count;
		for (int i = 0; i < chapterLevelCount; ++i) {
			string level = chapter.levels[i];
			if (levelManager.IsBossLevel(level)) { continue; }  // ignore boss levels
			int starCount = cache.GetLevelMaxStars(level);
			if (starCount >= 3) { ++completeCount; }
			++levelCount;
		}
		 
		float percentComplete = completeCount >= levelCount ? 100.0f : (float)completeCount / levelCount * 100.0f;
		return percentComplete;
	}

	private float ProcessLevelStyleShot(AchievementMapping achievement) {
		bool complete = false;
		if (Managers.InstanceInitialized()) {
			int styleShotCount = Managers.styleShotsManager.GetStyleShotCount(achievement.styleShot);
			complete = styleShotCount >= achievement.count;
		}
		return complete ? 100 : 0;
	}

	private float ProcessChapterStyleShot(AchievementMapping achievement, ChapterAchievementsMapping chapter, bool updateTrackingData) {
		PersistedDataManager cache = PersistedDataManager.instance;
		string trackingDataKey = string.Format("{0}_{1}", chapter.chapter.ToString(), achievement.styleShot.ToString());
		if (Managers.InstanceInitialized() && updateTrackingData) {
			int styleShotCount = Managers.styleShotsManager.GetStyleShotCount(achievement.styleShot);
			if (styleShotCount > 0) {
				cache.UpdateAchievementsTrackingData(trackingDataKey, styleShotCount);
			}
		}

		int lifetimeCount = cache.GetAchievementsTrackingData(trackingDataKey);		
		float percentComplete = lifetimeCount >= achievement.count ? 100.0f : (float)lifetimeCount / achievement.count * 100.0f;
		return percentComplete;
	}

	private float ProcessChapterBossBattle(ChapterAchievementsMapping chapter) {
		bool complete = false;
		PersistedDataManager cache = PersistedDataManager.instance;
		if (cache.GetLevelMaxStars(chapter.bossLevel) > 0) {
			complete = true;
		}
		return complete ? 100 : 0;
	}
	
	private float ProcessLifetimeGnomeCount(AchievementMapping achievement) {
		PersistedDataManager cache = PersistedDataManager.instance;
		int gnomeCount = cache.GetAchievementsTrackingData(LifetimeGnomeCountKey);
		float percentComplete = gnomeCount >= achievement.count ? 100.0f : (float)gnomeCount / achievement.count * 100.0f;
		return percentComplete;
	}
	
	private float ProcessLifetimeStarCount(AchievementMapping achievement) {
		PersistedDataManager cache = PersistedDataManager.instance;
		int totalStarCount = cache.GetTotalStars();
		float percentComplete = totalStarCount >= achievement.count ? 100.0f : (float)totalStarCount / achievement.count * 100.0f;
		return percentComplete;
	}
	
	private float ProcessLifetimeSecretPegCount(AchievementMapping achievement) {
		PersistedDataManager cache = PersistedDataManager.instance;
		int totalSecretPegCount = cache.GetTotalSecretPegsFound();
		float percentComplete = totalSecretPegCount >= achievement.count ? 100.0f : (float)totalSecretPegCount / achievement.count * 100.0f;
		return percentComplete;
	}

	private void BackfillAchievements() {
		ChapterAchievementsMapping currentChapter = SelectCurrentChapter();

		int chapterCount = chapterAchievements.Length;
		for (int i = 0; i < chapterCount; ++i) {
			ChapterAchievementsMapping chapter = chapterAchievements[i];
			if (chapter != currentChapter) {
				ProcessChapterAchievements(chapter, false, true);
			}
		}
	}

	private void PostAchievements() {
		if (_pendingAchievements.Count <= 0) return;
		if (_postingAchievements) return; // already doing this just wait
		PostAchievementsCoroutine();
	}

	private void PostAchievementsCoroutine() {
		_postingAchievements = true;

		GameServiceCenter gameServiceCenter = SharedManagers.gameServiceCenter;
		if (gameServiceCenter.IsAuthenticated()) {
			int achievementCount = _pendingAchievements.Count;
			for (int i = 0; i < achievementCount; ++i) {
				PendingAchievement pa = _pendingAchievements[i];
				SharedManagers.gameServiceCenter.PostAchievement(pa.identifier, pa.percentComplete);
			}
			_pendingAchievements.Clear();
		}

		_postingAchievements = false;
	}

	private IEnumerator AuthenticateCoroutine() {
		GameServiceCenter gameServiceCenter = SharedManagers.gameServiceCenter;
		gameServiceCenter.gameServiceCenterCallback += AuthenticationCallback;
		_authenticationStatus = GameServiceCenter.GameCenterCallBackCode.AUTHENTICATING;
		gameServiceCenter.Authenticate();
		while (_authenticationStatus == GameServiceCenter.GameCenterCallBackCode.AUTHENTICATING) {
			yield return null;
		}
		gameServiceCenter.gameServiceCenterCallback -= AuthenticationCallback;
	}

	private void AuthenticationCallback(GameServiceCenter.GameCenterCallBackCode result) {
		if (result == GameServiceCenter.GameCenterCallBackCode.ERROR 
		    || result == GameServiceCenter.GameCenterCallBackCode.AUTHENTICATING 
		    || result == GameServiceCenter.GameCenterCallBackCode.AUTHENTICATION_SUCCESS
		    || result == GameServiceCenter.GameCenterCallBackCode.AUTHENTICATION_FAILED
		    || result == GameServiceCenter.GameCenterCallBackCode.AUTHENTICATION_AUTO_LOGIN
		    ) {
			_authenticationStatus = result;
			if (result == GameServiceCenter.GameCenterCallBackCode.AUTHENTICATION_SUCCESS) {
				BackfillAchievements();
			}
		}
	}

}
