// The end of a rewarded video ad.
public delegate void OnVideoAdPlayEnd(bool result);
