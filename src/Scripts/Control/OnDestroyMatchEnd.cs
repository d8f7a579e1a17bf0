// The end of a board's match destruction.
public delegate void OnDestroyMatchEnd();
