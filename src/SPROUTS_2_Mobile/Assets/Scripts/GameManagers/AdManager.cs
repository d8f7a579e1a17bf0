/*
 * Wraps the IronSource SDK for rewarded videos and interstitials and turns its events into
 * one-shot callbacks. OnInit starts the SDK and subscribes the handlers below. ShowVideoAd and
 * ShowInterstitial park the caller's callback in a field, and the SDK's later closed or failed
 * event invokes it once and nulls it. For rewarded videos, _videoRewarded records between the
 * opened and closed events whether the reward was earned. Off mobile platforms both show methods
 * answer true at once without touching the SDK.
 */
using UnityEngine;

public class AdManager : Singleton<AdManager>
{
  /// <summary>
  /// Reset to false when a video opens and set true by the ended or rewarded event; its value at
  /// close is what the video callback receives.
  /// </summary>
  private bool _videoRewarded;
  /// <summary>
  /// Only one pending callback of each kind is held, so a second show call before the first
  /// finishes replaces the earlier callback.
  /// </summary>
  private OnVideoAdPlayEnd _videoCallback;
  private OnInterstitialAdPlayEnd _interstitilCallback;

  protected override void OnInit()
  {
    string[] p_stringArray = new string[2]
    {
      IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL
    };

    // Only the rewarded video and interstitial ad units are initialised, so only those two ad
    // types can be shown.
    IronSource.Agent.init("IRONSOURCE_APP_KEY", p_stringArray);

    IronSource.Agent.validateIntegration();
    IronSource.Agent.shouldTrackNetworkState(true);
    IronSource.Agent.setDynamicUserId(SystemInfo.deviceUniqueIdentifier);
    // Add Rewarded Video Events
    IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
    IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
    IronSourceEvents.onRewardedVideoAvailabilityChangedEvent +=
      RewardedVideoAvailabilityChangedEvent;
    IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
    IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
    IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
    IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;

    // Add Interstitial Events
    IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
    IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
    IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
    IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialAdShowFailedEvent;
  }
  
  // Invoked when the RewardedVideo ad view has opened.
  void RewardedVideoAdOpenedEvent()
  {
    Debug.Log("RewardedVideoAdOpenedEvent");
    // Cleared here so a reward earned on an earlier video cannot carry into this one.
    _videoRewarded = false;
  }

  // Invoked when the RewardedVideo ad view is about to be closed.
  void RewardedVideoAdClosedEvent()
  {
    Debug.Log("RewardedVideoAdClosedEvent");
    // The callback is nulled after one call so a later close or failure event from the same show
    // cannot fire it a second time.
    if (_videoCallback != null)
    {
      _videoCallback.Invoke(_videoRewarded);
      _videoCallback = null;
    }
  }

  // Invoked when there is a change in the ad availability status.
  void RewardedVideoAvailabilityChangedEvent(bool available)
  {
    bool rewardedVideoAvailability = available;
  }

  void RewardedVideoAdStartedEvent()
  {
    Debug.Log("RewardedVideoAdStartedEvent");
  }

  void RewardedVideoAdEndedEvent()
  {
    Debug.Log("RewardedVideoAdEndedEvent");
    _videoRewarded = true;
  }

  // Invoked when the user completed the video and should be rewarded.
  void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
  {
    Debug.Log("RewardedVideoAdRewardedEvent");
    _videoRewarded = true;
  }

  // Invoked when the Rewarded Video failed to show
  void RewardedVideoAdShowFailedEvent(IronSourceError error)
  {
    Debug.Log("RewardedVideoAdShowFailedEvent");
    if (_videoCallback != null)
    {
      // A failed show reports no reward and releases the callback, the same way the close path
      // does.
      _videoCallback.Invoke(false);
      _videoCallback = null;
    }
  }

  /// <summary>
  /// Called after an interstitial ad has been dismissed.
  /// </summary>
  private void InterstitialAdClosedEvent()
  {
    if (_interstitilCallback != null)
    {
      // Closing an interstitial counts as success; the load and show failure handlers below report
      // false instead.
      _interstitilCallback.Invoke(true);
      _interstitilCallback = null;
    }
  }

  void InterstitialAdReadyEvent()
  {
  }

  private void InterstitialAdLoadFailedEvent(IronSourceError err)
  {
    if (_interstitilCallback != null)
    {
      _interstitilCallback.Invoke(false);
      _interstitilCallback = null;
    }
  }

  private void InterstitialAdShowFailedEvent(IronSourceError err)
  {
    if (_interstitilCallback != null)
    {
      _interstitilCallback.Invoke(false);
      _interstitilCallback = null;
    }
  }

  /// <summary>
  /// Application pause call to the agent.
  /// </summary>
  /// <param name="isPaused"></param>
  void OnApplicationPause(bool isPaused)
  {
    IronSource.Agent.onApplicationPause(isPaused);
  }

  public void ShowVideoAd(OnVideoAdPlayEnd callback)
  {
    // Outside mobile platforms the callback gets true at once and no ad is shown.
    if (!Util.IsMobilePlatform())
    {
      callback.Invoke(true);
    }
    else if (IronSource.Agent.isRewardedVideoAvailable())
    {
      _videoCallback = callback;
      IronSource.Agent.showRewardedVideo();
    }
    else
    {
      // When no video is ready, the player sees a connection warning and the callback gets false
      // synchronously, so nothing is left pending.
      WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_CHEST");
      Debug.LogWarning("Rewarded Video is not available");
      callback.Invoke(false);
    }
  }

  public void LoadInterstitial()
  {
    IronSource.Agent.loadInterstitial();
  }

  public void ShowInterstitial(OnInterstitialAdPlayEnd callback)
  {
    if (!Util.IsMobilePlatform())
    {
      callback.Invoke(true);
    }
    else if (IronSource.Agent.isInterstitialReady())
    {
      // Shows only when a loaded interstitial is ready; LoadInterstitial is the call that asks the
      // SDK to fetch one.
      _interstitilCallback = callback;
      IronSource.Agent.showInterstitial();
    }
    else
    {
      Debug.LogWarning("Interstitial is not available");
      callback.Invoke(false);
    }
  }
}
