// The end of an interstitial ad.
public delegate void OnInterstitialAdPlayEnd(bool result);
