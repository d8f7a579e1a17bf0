// What a shop item sells.
public enum ShopItemType
{
	CHEST,
	GOLD,
	INAPP,
}
