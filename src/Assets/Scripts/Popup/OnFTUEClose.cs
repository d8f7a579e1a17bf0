// The end of an FTUE step group.
public delegate void OnFTUEClose(bool success);
