// Event names used through ToString() on UnityEventManager.
public enum EVENT_TYPE
{
	ChangeBackground,
}
