/// <summary>
/// Integer status codes compared against the errno field of API replies. Zero means success, and
/// the negative values are grouped by leading digits, with the -1000s, -2000s, -3000s and -6000s
/// ranges each holding one family of names. DoRecieve forwards a reply that lacks cmd only when its
/// errno differs from OK.
/// </summary>
public class ReturnCode
{
    /// <summary>
    /// P_DO_SOMETHING reports this value directly without making a request.
    /// </summary>
    public const int OK = 0;
    /// <summary>
    /// ApiSender writes this value into the responses it builds itself when offline, on timeout or
    /// on a WWW error, so callers handle those cases the same way as any errno from the server.
    /// </summary>
    public const int ERR_NETWORK = -1;
    public const int CC_RETURN_SIGNIN = 1;
    public const int CC_RETURN_RECONNECT = 2;
    public const int ERR_DB = -1001;
    public const int ERR_ACCOUNT_NOT_FOUND = -2001;
    public const int ERR_ACCOUNT_BLOCKED = -2002;
    public const int ERR_USER_NAME_DUPLICATE = -2003;
    public const int ERR_USER_NOT_ENOUGH_GOLD = -2004;
    public const int ERR_USER_NOT_ENOUGH_DIAMOND = -2005;
    public const int ERR_USER_NOT_FOUND = -2006;
    public const int ERR_USER_CREATURE_NOT_FOUND = -2007;
    public const int ERR_USER_CHEST_SLOT_DUPLICATE = -2008;
    public const int ERR_USER_CHEST_SLOT_FULL = -2009;
    public const int ERR_USER_CHEST_NOT_FOUND = -2010;
    public const int ERR_USER_CHEST_UNLOCKED_ALREADY = -2011;
    public const int ERR_USER_CHEST_STILL_UNLOCKED = -2012;
    public const int ERR_INVALID_CHEST_ID = -2013;
    public const int ERR_USER_NOT_ENOUGH_HEART = -2014;
    public const int ERR_USER_EQUIP_SLOT_FULL = -2015;

    public const int ERR_USER_REWARD_ALREADY_CLAIMED = -2021;
    public const int ERR_USER_INVALID_STAGE_NUMBER = -2022;
    public const int ERR_USER_PVE_NEXT_TIME_LEFT = -2023;
    public const int ERR_USER_PVE_NOT_CLEARED = -2024;
    public const int ERR_USER_PVE_LOCKED_CREATURE_SELECTED = -2025;

    public const int ERR_USER_TROPHY_QUEST_NOT_COMPLETED = -2031;
    public const int ERR_USER_QUEST_ALREADY_CLAIMED = -2032;
    public const int ERR_USER_INVALID_QUEST = -2033;

    public const int ERR_USER_AD_VIEW_COOLDOWN = -2041;

    public const int ERR_SHOP_NOT_FOR_SALE = -3001;
    public const int ERR_SHOP_OUT_OF_STOCK = -3002;
    public const int ERR_SHOP_NOT_ENOUGH_CURRENCY = -3003;
    public const int ERR_SHOP_INVALID_ITEM_TYPE = -3004;
    public const int ERR_SHOP_NOT_RECEIPT_VERIFIED = -3005;

    public const int ERR_WEEKLY_TOURNAMENT_REWARD_ALREADY = -6009;
}
