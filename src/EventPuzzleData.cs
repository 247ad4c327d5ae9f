/*
 * Holds one event day's scene name and reward items parsed from tunables. A puzzle counts as
 * completed once the persisted best score for its scene is above zero.
 */
using System.Collections.Generic;

public class EventPuzzleData
{
	private const string SceneKey = "scene";
	private const string RewardContentsKey = "rewardContents";

	public string scene;
	public MTXBundleItem[] rewardContents;

	public bool LoadData(Dictionary<string, object> data)
	{
		bool result = true;
		result = result && EventManager.TryGetString(SceneKey, data, out scene);
		result = result && EventManager.TryGetBundleItemArray(RewardContentsKey, data, out rewardContents);
		return result;
	}

	public bool IsCompleted()
	{
		return PersistedDataManager.instance.GetLevelMaxScore(scene) > 0;
	}
}
