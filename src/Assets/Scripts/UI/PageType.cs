// The lobby pages, in the order of their tabs.
public enum PageType
{
	/// <summary>
	/// Values are implicit, 0 to 3, so inserting a member shifts every later value.
	/// </summary>
	SHOP,
	CREATURES,
	BATTLE,
	QUESTS,
}
