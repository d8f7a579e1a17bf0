// The end of a PvP server connection attempt.
public delegate void OnNetConnected(bool connected);
