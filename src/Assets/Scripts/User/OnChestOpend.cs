// The end of a chest opening request.
public delegate void OnChestOpend(bool success);
