/*
 * Asks the ad mediation service whether a rewarded video can be shown.
 */
using UnityEngine;

public class AdsMediatorManager : MonoBehaviour
{
	public bool IsRVAvailable()
	{
		return IronSource.Agent.isRewardedVideoAvailable();
	}
}
