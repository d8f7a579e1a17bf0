// The transition of a scene move.
public enum FaderType
{
	/// <summary>
	/// The only transition value; MoveLobby(Enum) ignores whatever value it receives.
	/// </summary>
	CROSS_FADE,
}
