// An achievement's progress waiting to be posted to the game service.
public class PendingAchievement {
	public string identifier;
	public float percentComplete;

	public PendingAchievement(string identifier, float percentComplete) {
		this.identifier = identifier;
		this.percentComplete = percentComplete;
	}
}
