// The animation of a TextEffect.
public enum EffectType
{
	NONE,
	BLINK,
	TELETYPE,
}
