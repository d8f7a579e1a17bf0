// The state of the chest opening stage.
public enum GachaState
{
	Ready,
	Running,
	Closed,
}
