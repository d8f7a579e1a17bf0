// The prize of the daily spin.
public enum DailySpinResult
{
	/// <summary>
	/// Selects which reward animation the daily spin plays.
	/// </summary>
	Gold,
	Gem,
	Chest,
}
