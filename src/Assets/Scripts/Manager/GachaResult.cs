// A step of a chest opening.
public enum GachaResult
{
	None,
	Gold,
	Gem,
	Creature,
}
