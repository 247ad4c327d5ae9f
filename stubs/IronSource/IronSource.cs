// Stand-in for the IronSource ad mediation SDK: an ad service that is not rebuilt, so no video is ever available and no reward is raised.
using System;

public class IronSourcePlacement
{
	public string placementName;
	public string rewardName;
	public int rewardAmount;
}

public class IronSource
{
	static readonly IronSource _agent = new IronSource();
	public static IronSource Agent { get { return _agent; } }

	public bool isRewardedVideoAvailable()
	{
		return false;
	}

	public void showRewardedVideo()
	{
		UnityEngine.Debug.Log("IronSource stand-in: no video available");
	}
}

public static class IronSourceEvents
{
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
}
