// The direction of a scene move.
public enum SceneMoveDirection
{
	/// <summary>
	/// The only direction value; MoveLobby(Enum) accepts it and ignores it.
	/// </summary>
	UpToDown,
}
