// Stand-in for the ironSource ads SDK: the agent answers that no ad is available and shows none; no event fires.
using System;
using UnityEngine;

public class IronSource
{
	public static IronSourceIAgent Agent { get; } = new IronSourceAgent();
}

public interface IronSourceIAgent
{
	void init(string appKey, params string[] adUnits);
	void validateIntegration();
	void shouldTrackNetworkState(bool track);
	bool setDynamicUserId(string dynamicUserId);
	void onApplicationPause(bool pause);
	bool isRewardedVideoAvailable();
	void showRewardedVideo();
	void loadInterstitial();
	bool isInterstitialReady();
	void showInterstitial();
}

class IronSourceAgent : IronSourceIAgent
{
	/// <summary>
	/// The app key is ignored and only a log line results; the SDK's init starts ironSource with
	/// that key.
	/// </summary>
	public void init(string appKey, params string[] adUnits) { Debug.Log("IronSource.init " + string.Join(",", adUnits)); }
	public void validateIntegration() { }
	public void shouldTrackNetworkState(bool track) { }
	public bool setDynamicUserId(string dynamicUserId) { return true; }
	public void onApplicationPause(bool pause) { }
	public bool isRewardedVideoAvailable() { return false; }
	public void showRewardedVideo() { }
	public void loadInterstitial() { Debug.Log("IronSource.loadInterstitial"); }
	public bool isInterstitialReady() { return false; }
	public void showInterstitial() { }
}

public class IronSourceAdUnits
{
	public static string REWARDED_VIDEO { get { return "rewardedvideo"; } }
	public static string INTERSTITIAL { get { return "interstitial"; } }
}

/// <summary>
/// Empty here; the SDK's error carries a code and a description.
/// </summary>
public class IronSourceError
{
}

public class IronSourcePlacement
{
}

public static class IronSourceEvents
{
	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
	public static event Action onRewardedVideoAdStartedEvent;
	public static event Action onRewardedVideoAdEndedEvent;
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
	public static event Action onInterstitialAdReadyEvent;
	public static event Action onInterstitialAdClosedEvent;
	public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
	public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;
}
