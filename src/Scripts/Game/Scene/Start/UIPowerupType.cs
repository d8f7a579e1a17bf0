// The kind of a powerup tip (UIPowerupIcon.type).
public enum UIPowerupType
{
	Powerup,
	Obstacle,
}
