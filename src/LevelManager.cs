/*
 * Holds the ordered level list and answers questions about it: index, displayed level number,
 * series membership and star totals. Downloaded bundle manifests insert extra levels into the
 * list. Each scene load clears the load flag and recomputes the current level's index, its
 * position in a series and its level number, so the getters describe the scene loaded last.
 * LoadLevel routes each load through bundle availability. Levels whose bundle is missing are
 * queued and loaded once OnLevelsDownloaded fires. Otherwise DoSceneLoad runs a spinner transition
 * and an async scene load, refusing any load that overlaps another.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class LevelManager : MonoBehaviour
{
	public List<LevelInfo> levelNames;
	public CrewGateDefinition[] crewGateLevels;
	/// <summary>
	/// Number of contiguous list entries that share the current level's series ID; 0 when the level
	/// is not in a series.
	/// </summary>
	private int _seriesLevelCount;
	public List<MasterDialogData> endOfGameDialogList;

	private int _currentLevelIndex = -1;
	/// <summary>
	/// Zero-based position of the current level inside its series run, or -1 outside a series.
	/// </summary>
	private int _currentLevelSeriesIndex = -1;
	private int _currentLevelNumber = -1;

	private string _waitingToLoadScene;
	private string _waitingToLoadBundleKey;

    /// <summary>
    /// Static, so it survives scene changes. It holds the highest series index whose master dialogs
    /// finished, and HasSeenSeriesLevelDialog compares against it.
    /// </summary>
    private static int _maxLevelDialogShowedInSeries = -1;

    // True if the current scene name is "metamap".
    public static bool IsMetamapActiveScene()
    {
        return Application.loadedLevelName == "metamap";
    }

	private void Awake()
	{
		//We won't get the LevelWasLoaded function if it already happened, ensure that it always happens IE: The first level
		OnLevelWasLoaded(-1);

		BundleManager bm = SharedManagers.bundleManager;
		bm.OnManifestDownloaded += OnManifestDownloaded;
		bm.OnLevelsDownloaded += OnLevelsDownloaded;

		// in case manifests got downloaded before LevelManager was instantiated
		bm.VisitAllManifests(OnManifestDownloaded);

		GameObject spinnerObject = Instantiate<GameObject>(loadingSpinnerPrefab);
		Transform spinnerTransform = spinnerObject.transform;
		Vector3 spinnerLocalPosition = spinnerTransform.localPosition;
		// The prefab's local position is read before parenting and written back after, so it keeps
		// that offset under this transform. DoSceneLoad needs the LoadingSpinner stored below.
		spinnerTransform.parent = transform;
		spinnerTransform.localPosition = spinnerLocalPosition;
		spinnerTransform.localScale = Vector3.one;
		_loadingSpinner = spinnerObject.GetComponent<LoadingSpinner>();
	}

	private void OnLevelWasLoaded(int unityLevelIndex)
	{
		// Clears the static flag that DoSceneLoad set, which allows the next load, then recomputes
		// the current-level fields for the new scene.
		_loadInProgress = false;
        InitIndicies();

		if( Managers.InstanceInitialized() ){
            Managers.masterDialogManager.OnMasterDialogsComplete += OnMasterDialogsComplete;
		}
	}

	private void OnDestroy()
	{
		BundleManager bm = SharedManagers.bundleManager;
		bm.OnManifestDownloaded -= OnManifestDownloaded;
		bm.OnLevelsDownloaded -= OnLevelsDownloaded;
	}

	private void OnManifestDownloaded(string key, BundleManifest manifest)
	{
		if (manifest.levelNames != null && manifest.levelNames.Count > 0)
		{
			// Example: insertLevelsAfter found at index 4 gives an insert at 5; a scene that is
			// not found gives -1, and the levels are appended.
			int insertIndex = GetLevelIndex(manifest.insertLevelsAfter);
			if (insertIndex >= 0)
			{
				insertIndex++; // do NOT do it before checking greater than 0 or index will act weird
			}
			else
			{
				// if not found or explicitly set to 'none', insert at end
				insertIndex = levelNames.Count;
			}

			levelNames.InsertRange(insertIndex, manifest.levelNames);
			// Inserted levels can change the star total, so the cache is cleared.
			_cachedMaxStars = -1;
		}
	}

	private int _cachedMaxStars = -1;
	public int GetMaxPossibleStars()
	{
		// The value stays cached until levels are inserted. Example: 10 levels with 2 bosses give
		// 3 + 8 × 3 = 27.
		if (_cachedMaxStars >= 0)
		{
			// already calculated
			return _cachedMaxStars;
		}

		_cachedMaxStars = 3; // 3 - 1-star bonus for beating the game

		for (int i = 0, cnt = levelNames.Count; i < cnt; i++)
		{
			LevelInfo info = levelNames[i];
			if (!info.isBossLevel)
			{
				// 3 - up to 3 stars available per non-boss level
				_cachedMaxStars += 3;
			}
		}

		return _cachedMaxStars;
	}

	public int GetLevelIndex(string sceneName)
	{
		int index = -1;
		for (int i = 0, cnt = levelNames.Count; i < cnt; i++)
		{
			LevelInfo info = levelNames[i];
			if (info.sceneName == sceneName)
			{
				index = i;
				break;
			}
		}

		return index;
	}

	public int GetLevelNumber(string sceneName)
	{
		int index = GetLevelIndex(sceneName);
		return CalculateLevelNumber(index);
	}

	public string GetLevelSceneName(int index)
	{
		return levelNames[index].sceneName;
	}

	//Must be reset on level load, indicies are done at that time
	private void InitIndicies()
	{
		string currentLevelName = Application.loadedLevelName;
		// Matches by loaded scene name. An index of -1 leaves every series field at its reset
		// value and makes the level number -1.
		_currentLevelIndex = levelNames.FindIndex(x => x.sceneName.Equals(currentLevelName));

		//See if level is in a series and what it is relative to other levels
		_currentLevelSeriesIndex = -1;
		_seriesLevelCount = 0;
		if (_currentLevelIndex >= 0)
		{
			LevelInfo currentLevelInfo = levelNames[_currentLevelIndex];
			if (!string.IsNullOrEmpty(currentLevelInfo.seriesID))
			{ //Determine if the level is in a series
				int firstSeriesID = _currentLevelIndex;
				// Walks back while entries share the series ID to find the run's first index, then
				// counts forward from there. Example: series IDs [none, A, A, A, none] with
				// current index 2 give first index 1, series index 1 and count 3.
				for (int i = _currentLevelIndex; i >= 0; i--)
				{
					if (levelNames[i].seriesID == currentLevelInfo.seriesID)
					{
						firstSeriesID = i;
					}
					else
					{
						break;
					}
				}
				_currentLevelSeriesIndex = _currentLevelIndex - firstSeriesID;


				int count = levelNames.Count;
				_seriesLevelCount = 0;
				for (int i = firstSeriesID; i < count; i++)
				{
					if (levelNames[i].seriesID == currentLevelInfo.seriesID)
					{
						_seriesLevelCount++;
					}
					else
					{
						break;
					}
				}
			}
		}

		CalculateCurrentLevelNumber();
	}

	public LevelInfo GetLevelInfo(int levelNumber)
	{
		return levelNames[levelNumber];
	}

	public int GetCurrentLevelIndex()
	{
		return _currentLevelIndex;
	}

	public int GetCurrentLevelNumber()
	{
		return _currentLevelNumber;
	}

	public int GetUnlockedLevelNumber()
	{
		//Return last unlocked level IE the next level to play.
		int lastUnlockedIndex = PersistedDataManager.instance.GetMaxLevelPlayed() - 1;
		// The max-played value becomes a list index once one is subtracted, and that index is then
		// numbered.
		return CalculateLevelNumber(lastUnlockedIndex);
	}

	private int CalculateLevelNumber(int index)
	{
		// Counts each entry up to index as one level, except entries that continue the same
		// non-empty series as the entry before them. Example: series IDs [none, A, A, A, none] map
		// indexes 0 to 4 to numbers 0, 1, 1, 1, 2. An index of -1 skips the loop and returns -1.
		int levelNumber = index;
		string curSeriesID = null;
		for (int i = 0; i <= index; i++)
		{
			string nextSeriesID = levelNames[i].seriesID;
			if (curSeriesID == nextSeriesID && !string.IsNullOrEmpty(curSeriesID))
			{
				levelNumber--;
			}
			curSeriesID = nextSeriesID;
		}

		return levelNumber;
	}

	private void CalculateCurrentLevelNumber()
	{
		_currentLevelNumber = CalculateLevelNumber(_currentLevelIndex);
	}

	public int GetLevelNumberOfNextSeries(bool atCrewGate)
	{
		return CalculateLevelNumber(GetIndexOfNextSeries(atCrewGate));
	}

	private int GetIndexOfNextSeries(bool atCrewGate)
	{
		// Starts at the max-played value, or one less when not at a crew gate, and moves forward
		// to the first entry with a series ID. The start counts if it is itself in a series. If no
		// such entry exists, the last index is used.
		int levelOffset = atCrewGate ? 0 : -1;
		int index = PersistedDataManager.instance.GetMaxLevelPlayed() + levelOffset;
		int count = levelNames.Count;

		for ( ; index < count && string.IsNullOrEmpty(levelNames[index].seriesID); index++)
		{}

		if (index >= count)
			index = count - 1;

		return index;
	}

	public string GetNextLevelSceneName()
	{
		// When the current scene is not in the list its index is -1, so this returns the first
		// level.
		int currIndex = GetCurrentLevelIndex();
		int nextIndex = currIndex + 1;
		if (nextIndex >= levelNames.Count)
			return null;

		return levelNames[nextIndex].sceneName;
	}

	public void LoadNextLevel()
	{
		string nextLevel = GetNextLevelSceneName();
		if (nextLevel != null)
		{
			LoadLevel(nextLevel, allowLoadMidSeries: true);
		}
	}

	public void ReloadCurrentLevel()
	{
		int currIndex = GetCurrentLevelIndex();
		string currLevel = levelNames[currIndex].sceneName;

		LoadLevel(currLevel, allowLoadMidSeries: true);
	}

	public bool IsLevelAvailable(string name)
	{
		BundleManager bm = SharedManagers.bundleManager;

		string bundleKey = bm.GetBundleKeyForLevel(name);
		// A level with no bundle key is treated as always available.
		return string.IsNullOrEmpty(bundleKey) || bm.AreLevelsAvailable(bundleKey);
	}

	public bool HasCompletedLevel(string sceneName)
	{
        // A level counts as completed only when its stored max score is greater than 1.
        return PersistedDataManager.instance.GetLevelMaxScore(sceneName) > 1;
	}

	public bool HasCompletedLastLevel()
	{
		string lastLevelName = levelNames[levelNames.Count - 1].sceneName;
		return HasCompletedLevel(lastLevelName);
	}

	public bool IsFirstAttemptAtCurrentLevel()
	{
		string currLevelName = Application.loadedLevelName;
		PersistedDataManager pdm = PersistedDataManager.instance;
		return pdm.GetLevelMaxScore(currLevelName) == 0 && pdm.GetLivesLostOnLevel(currLevelName) == 0;
	}

	public bool LoadLevel(string name, bool allowLoadMidSeries=false)
	{
		AdsMissionControl adsMission = SharedManagers.adsMissionControl;
		adsMission.ResetCap(AdsMissionControl.AdsServingLocation.PointOfLose);
		adsMission.ResetCap(AdsMissionControl.AdsServingLocation.PreLevelStart);

		bool didLoadLevel = false;

		//keep bosses as separate levels with exception of non-latest series's first level
		if (!allowLoadMidSeries && SharedManagers.levelManager.isLevelInSeries(name))
		{
			// Unless mid-series loads are allowed, a request for any level in a series is
			// redirected to that series' first entry.
			name = SharedManagers.levelManager.GetFirstLevelInSeries(name);
		}

		BundleManager bundleManager = SharedManagers.bundleManager;
		string bundleKey = bundleManager.GetBundleKeyForLevel(name);
		// When the bundle is not yet downloaded, the request is remembered and its download
		// prioritised. OnLevelsDownloaded finishes the load later, and this call returns false.
		if (!string.IsNullOrEmpty(bundleKey) &&
			!bundleManager.AreLevelsAvailable(bundleKey))
		{
			_waitingToLoadScene = name;
			_waitingToLoadBundleKey = bundleKey;
			bundleManager.PrioritizeBundleDownload(bundleKey);
		}
		else
		{
			// Returns true only when this call moved the flag from false to true, so a load that
			// DoSceneLoad rejects reports false.
			bool wasLoadInProgress = _loadInProgress;
			DoSceneLoad(name);

			// set based on whether load was successful
			didLoadLevel = !wasLoadInProgress && _loadInProgress;
		}

		return didLoadLevel;
	}

	private static bool _loadInProgress;
	public void DoSceneLoad(string sceneName)
	{
		// The flag is static and cleared only in OnLevelWasLoaded, so a second request made before
		// the new scene arrives is logged and dropped.
		if (_loadInProgress)
		{
			PDebug.LogError("Tried to load a scene during another load.");
			return;
		}

		_loadInProgress = true;

		// The async scene load starts only from the spinner's transition callback.
		_loadingSpinner.DoTransitionIn(() => {
			Application.LoadLevelAsync(sceneName);
		});
	}

	// delay (in seconds) from download completing to starting download of next bundle
	private const float PostBundleDownloadDelay = 0.1f;
	public GameObject loadingSpinnerPrefab;

	private void OnLevelsDownloaded(string key)
	{
		if (_waitingToLoadBundleKey == key)
		{
			// The scene name is passed before the pending fields are cleared. The retry waits
			// PostBundleDownloadDelay and allows loading mid-series.
			StartCoroutine(DelayedLoadLevelCoroutine(_waitingToLoadScene));
			_waitingToLoadBundleKey = null;
			_waitingToLoadScene = null;
		}
	}

	public void SetPendingBundleLevelLoad(string sceneName)
	{
		// Records a pending load without requesting a download; it runs when OnLevelsDownloaded
		// reports the matching key.
		_waitingToLoadBundleKey = SharedManagers.bundleManager.GetBundleKeyForLevel(sceneName);
		_waitingToLoadScene = sceneName;
	}

	private IEnumerator DelayedLoadLevelCoroutine(string sceneName)
	{
		yield return new WaitForSeconds(PostBundleDownloadDelay);
		LoadLevel(sceneName, allowLoadMidSeries: true);
	}

	public void LoadFirstLevelInSeries()
	{
		// Steps back by the series index to the run's first entry and calls DoSceneLoad directly,
		// skipping LoadLevel's bundle check and ad cap resets. The current level must be in a
		// series.
		DoSceneLoad(levelNames[_currentLevelIndex - _currentLevelSeriesIndex].sceneName);
	}

	public bool isLevelInSeries()
	{
		return _currentLevelSeriesIndex >= 0;
	}

	private string GetSeriesID(string sceneName)
	{
		// Finds the first entry for this scene that has a non-empty series ID; null when the scene
		// is absent or has no series.
		string seriesID = null;
		for (int i = 0, cnt = levelNames.Count; i < cnt; i++)
		{
			LevelInfo info = levelNames[i];
			if (info.sceneName == sceneName && !string.IsNullOrEmpty(info.seriesID))
			{
				seriesID = info.seriesID;
				break;
			}
		}
		return seriesID;
	}

	public bool isLevelInSeries(string sceneName)
	{
		return GetSeriesID(sceneName) != null;
	}

	public bool IsBossLevel(string sceneName)
	{
		for (int i = 0, cnt = levelNames.Count; i < cnt; i++)
		{
			LevelInfo info = levelNames[i];
			if (info.sceneName == sceneName)
			{
				return info.isBossLevel;
			}
		}

		return false;
	}

	public string GetFirstLevelInSeries(string sceneName)
	{
		string firstLevel = null;
		string seriesID = GetSeriesID(sceneName);
		if (seriesID != null)
		{
			// Searches from the start of the list, so the first entry anywhere with this series ID
			// is returned.
			for (int i = 0, cnt = levelNames.Count; i < cnt; i++)
			{
				LevelInfo info = levelNames[i];
				if (info.seriesID == seriesID)
				{
					firstLevel = info.sceneName;
					break;
				}
			}
		}

		return firstLevel;
	}

	public string GetFinalLevelInSeries(string sceneName)
	{
		string finalLevel = null;
		string seriesID = GetSeriesID(sceneName);
		if (seriesID != null)
		{
			int index = GetLevelIndex(sceneName);

			// Walks forward from the scene's own index and stops at the first entry that belongs
			// to another series.
			for (int i = index, cnt = levelNames.Count; i < cnt; i++)
			{
				LevelInfo info = levelNames[i];
				if (info.seriesID == seriesID)
				{
					finalLevel = info.sceneName;
				}
				else
				{
					break;
				}
			}
		}

		return finalLevel;
	}

	public List<string> GetAllLevelsInSeries(string sceneName)
	{
		List<string> retVal = new List<string>();
		string seriesID = GetSeriesID(sceneName);
		if (seriesID != null)
		{
			// Collects every entry with this series ID, whether or not the entries are contiguous.
			for (int i = 0, cnt = levelNames.Count; i < cnt; i++)
			{
				LevelInfo info = levelNames[i];
				if (info.seriesID == seriesID)
				{
					retVal.Add(info.sceneName);
				}
			}
		}

		return retVal;
	}

	public int getCurrentLevelSeriesIndex()
	{
		return _currentLevelSeriesIndex;
	}

	public int getCurrentLevelSeriesCount()
	{
		return _seriesLevelCount;
	}

	public bool isFirstLevelInSeries()
	{
		return _currentLevelSeriesIndex == 0;
	}

	public bool isNonFinalLevelInSeries()
	{
		// Example: with a series count of 3, indices 0 and 1 are non-final and 2 is final; -1 is
		// neither.
		return _currentLevelSeriesIndex >= 0 && _currentLevelSeriesIndex < _seriesLevelCount - 1;
	}

	public bool IsFinalLevelInSeries()
	{
		return _currentLevelSeriesIndex >= 0 && _currentLevelSeriesIndex == _seriesLevelCount - 1;
	}

	public void ClearLevelSeriesData()
	{
		_maxLevelDialogShowedInSeries = -1;
	}

	private void OnMasterDialogsComplete()
	{
		// Records the current series index, so this level and earlier ones in the series then
		// report the dialog as seen.
		_maxLevelDialogShowedInSeries = _currentLevelSeriesIndex;
	}

	public bool HasSeenSeriesLevelDialog()
	{
		// After ClearLevelSeriesData the stored value is -1, so only a level outside a series
		// (index -1) reports true.
		return _currentLevelSeriesIndex <= _maxLevelDialogShowedInSeries;
	}

	public int GetLevelSeriesIndex()
	{
		return _currentLevelSeriesIndex;
	}

	public int GetSeriesLevelCount()
	{
		return _seriesLevelCount;
	}

	public CrewGateDefinition GetCrewGateDefinitionForLevel(string unlockedLevelName)
	{
		int numlevelNames = crewGateLevels.Length;

		// Returns the first definition whose unlockedLevelName matches, or null.
		// GetCrewGateIndexForLevel uses the same match but returns its index or -1.
		for (int i = 0; i < numlevelNames; i++)
		{
			if (crewGateLevels[i].unlockedLevelName == unlockedLevelName)
			{
				return crewGateLevels[i];
			}
		}

		return null;
	}

	public int GetCrewGateIndexForLevel(string unlockedLevelName)
	{
		int numlevelNames = crewGateLevels.Length;

		for (int i = 0; i < numlevelNames; i++)
		{
			if (crewGateLevels[i].unlockedLevelName == unlockedLevelName)
			{
				return i;
			}
		}

		return -1;
	}

	private LoadingSpinner _loadingSpinner;
	public void OnApplicationPause(bool isPaused)
	{
		// Any exception from the spinner's pause handling is caught and logged instead of
		// propagating.
		try
		{
			if (_loadingSpinner != null)
			{
				_loadingSpinner.HandleApplicationPause(isPaused);
			}
		}
		catch
		{
			PDebug.LogError("Caught error in LevelManager::OnApplicationPause");
		}
	}
}
