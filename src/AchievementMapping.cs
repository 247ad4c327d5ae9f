using System;

// One achievement: what it counts, how many are needed, and its identifier on the game service.
[Serializable]
public class AchievementMapping {
	public AchievementsManager.AchievementType type;
	public int count;
	public StyleShotsManager.StyleShot styleShot;
	public string googlePlayIdentifier;
}
