// The end of a counter's countdown animation.
public delegate void OnPlayCounterEnd(bool zero);
