/*
 * Loads read-only game tables (PvP tiers, quests, shop items, upgrade costs and wheel rewards)
 * from JSON into static lists or maps, and looks entries up by id or name. Each table class
 * follows the same order: Init clears its static collection, LoadJson walks one top-level JSON
 * array, and LoadFrom copies one object's fields into a new instance. Localized Title and Desc
 * getters cache LocalizationData output per instance and refresh it when the cache is empty or the
 * language differs from currentLang. FTUE tracks tutorial progress per part in PlayerPrefs and
 * keeps one static Current part. The file also defines store item and gacha result holders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Security.Cryptography;

public class PvPData
{
    /// <summary>
    /// Cached result of LocalizationData.Get(title), filled lazily by Title.
    /// </summary>
    private string _localizedTitle = string.Empty;
    public static PvPData Current = null;
    public SystemLanguage currentLang = SystemLanguage.Unknown;
    /// <summary>
    /// Shared by every lookup below; it is empty until Init runs, so Get returns null and
    /// GetByMedalCount throws before then.
    /// </summary>
    private static List<PvPData> _pvpLists = new List<PvPData>();
    public List<string> item_rewards = new List<string>();
    #region Members
    public int id;
    public string name;
    public string title;
    public string desc;
    public int rank_req;
    public int rank_demo;
    public int bonus_reward;
    public int gold_reward_min;
    public int gold_reward_max;
    public int zap_max;
    public string map;
    public string icon;
    public string usingAi;
    public int elo_range_min;
    public int elo_range_max;
    public int ai_creature_tier;
    public int ai_creature_stage;
    public int ai_level_min;
    public int ai_level_max;
    public int ai_threshold;
    #endregion

    public PvPData()
    {
    }

    public static PvPData Get(string name)
    {
        return _pvpLists.Find(x => x.name == name);
    }

    public static PvPData Get(int nTier)
    {
        return _pvpLists.Find(x => x.id == nTier);
    }

    /// <summary>
    /// Counts the tiers whose threshold the medal total reaches and returns the entry at that count
    /// minus one. This picks the highest reached tier only if the list is in ascending threshold
    /// order. Example with rank_req 0, 100, 300 and medals 150: two tiers qualify, index goes from
    /// -1 to 1, and the second entry is returned. If none qualify, index stays -1 and the list
    /// indexer throws.
    /// </summary>
    public static PvPData GetByMedalCount(int medals, int addMedal)
    {
        int index = -1;
        // Negative medal totals are treated as zero.
        medals = medals >= 0 ? medals : 0;
        for (int i = 0; i < _pvpLists.Count; i++) {
            // A zero or positive medal change is tested against rank_req; a negative change uses
            // rank_demo, so gaining and losing medals can map the same total to different tiers.
            if (addMedal >= 0)
            {
                index += _pvpLists[i].rank_req <= medals ? 1 : 0;
            }
            else
            {
                index += _pvpLists[i].rank_demo <= medals ? 1 : 0;
            }
        }
        return _pvpLists[index];
    }

    public static List<PvPData> GetAll()
    {
        // Returns the live static list, so callers that modify it change the table for everyone.
        return _pvpLists;
    }

    public static int Count
    {
        get
        {
            return _pvpLists.Count;
        }
    }

    #region Loaders
    /// <summary>
    /// Clears first, so calling Init again replaces the table instead of adding duplicates.
    /// </summary>
    public static void Init(TextAsset textAsset)
    {
        _pvpLists.Clear();
        LoadJson(textAsset);
    }

    private static void LoadJson(TextAsset textAsset)
    {
        JSONObject data = new JSONObject(textAsset.text);
        // Expects the tiers under a top-level "pvp" array; entries are kept in file order.
        List<JSONObject> QuestList = data["pvp"].list;
        foreach (JSONObject d in QuestList) {
            PvPData newData = new PvPData();
            newData.LoadFrom(d);
            _pvpLists.Add(newData);
        }
    }

    private void LoadFrom(JSONObject obj)
    {
        id = (int)obj["id"].n;
        name = obj["name"].str;
        title = obj["title"].str;
        desc = obj["desc"].str;
        rank_req = (int)obj["rank_req"].n;
        rank_demo = (int)obj["rank_demo"].n;
        bonus_reward = (int)obj["bonus_reward"].n;
        gold_reward_min = (int)obj["gold_reward_min"].n;
        gold_reward_max = (int)obj["gold_reward_max"].n;
        zap_max = (int)obj["zap_max"].n;
        map = obj["map"].str;
        icon = obj["icon"].str;
        // The JSON key is "ai", stored as a string.
        usingAi = obj["ai"].str;

        elo_range_min = (int)obj["elo_range_min"].n;
        elo_range_max = (int)obj["elo_range_max"].n;
        ai_creature_tier = (int)obj["ai_creature_tier"].n;
        // Fixed at 10 for every tier; it is not read from the JSON.
        ai_creature_stage = 10;
        ai_level_min = (int)obj["ai_level_min"].n;
        ai_level_max = (int)obj["ai_level_max"].n;
        ai_threshold = (int)obj["ai_threshold"].n;
        // Item rewards are read only when "item_reward" is an array; otherwise item_rewards stays
        // empty.
        if (obj["item_reward"].IsArray)
        {
            foreach (JSONObject item in obj["item_reward"].list)
            {
                string items = item.str;
                item_rewards.Add(items);
            }
        }
    }

    #endregion

    #region Accessors
    public string Title
    {
        get
        {
            // Re-localizes when nothing is cached yet or the language has changed since
            // currentLang was set. This getter never writes currentLang, so while it differs from
            // LocalizationData.language every call repeats the lookup.
            if (string.IsNullOrEmpty(_localizedTitle) || currentLang != LocalizationData.language)
            {
                _localizedTitle = LocalizationData.Get(title);
            }
            return _localizedTitle;
        }
    }

    #endregion
}

public class QuestData
{
    #region Members
    public int id;
    public string name;
    public QUEST_TYPE type;
    public string title;
    public string desc;
    public int variable;
    public int gold_reward;
    public int gem_reward;
    public string item_reward;
    #endregion
    private string _localizedTitle = string.Empty;
    private string _localizedDesc = string.Empty;
    /// <summary>
    /// Shared by Title and Desc; only Desc updates it, which also stops Title from re-localizing
    /// until the language changes again.
    /// </summary>
    public SystemLanguage currentLang = SystemLanguage.Unknown;

    private static List<QuestData> _questList = new List<QuestData>();
    /// <summary>
    /// Ids of quests whose type is DAILY, collected during loading and cleared together with
    /// _questList.
    /// </summary>
    private static List<int> _dailyQuestIds = new List<int>();

    public QuestData()
    {
    }

    public static QuestData Get(string strName)
    {
        // Uses name.Equals, so an entry with a null name throws when the search reaches it.
        return _questList.Find(x => x.name.Equals(strName));
    }

    public static QuestData Get(int id)
    {
        return _questList.Find(x => x.id == id);
    }

    #region Loaders
    public static void Init(TextAsset textAsset)
    {
        _questList.Clear();
        _dailyQuestIds.Clear();
        LoadJson(textAsset);
    }

    private static void LoadJson(TextAsset textAsset)
    {
        JSONObject data = new JSONObject(textAsset.text);
        List<JSONObject> QuestList = data["quests"].list;
        foreach (JSONObject d in QuestList)
        {
            QuestData newData = new QuestData();
            newData.LoadFrom(d);
            _questList.Add(newData);
            // Daily quest ids are collected while loading so they need no separate scan of
            // _questList.
            if (newData.type == QUEST_TYPE.DAILY)
            {
                _dailyQuestIds.Add(newData.id);
            }
        }
    }

    private void LoadFrom(JSONObject obj)
    {
        id = (int)obj["id"].n;
        name = obj["name"].str;

        // Maps the "type" string to QUEST_TYPE; a value other than "daily", "achievement" or
        // "mastery" leaves type at the enum's default value of zero.
        string questType = obj["type"].str;
        if (questType.Equals("daily"))
        {
            type = QUEST_TYPE.DAILY;
        }
        else if (questType.Equals("achievement"))
        {
            type = QUEST_TYPE.ACHIEVEMENT;
        }
        else if (questType.Equals("mastery"))
        {
            type = QUEST_TYPE.MASTERY;
        }

        title = obj["title"].str;
        desc = obj["desc"].str;
        variable = (int)obj["variable"].n;
        gold_reward = (int)obj["gold_reward"].n;
        gem_reward = (int)obj["gem_reward"].n;
        item_reward = obj["item_reward"].str;
    }
    #endregion

    #region Accessors
    public string Title
    {
        get
        {
            if (string.IsNullOrEmpty(_localizedTitle) || currentLang != LocalizationData.language)
            {
                _localizedTitle = LocalizationData.Get(title);
            }
            return _localizedTitle;
        }
    }

    public string Desc
    {
        get
        {
            // Like Title, but it also records the current language, so later calls use the cache
            // until LocalizationData.language changes.
            if (string.IsNullOrEmpty(_localizedDesc) || currentLang != LocalizationData.language)
            {
                _localizedDesc = LocalizationData.Get(desc);
                currentLang = LocalizationData.language;
            }
            return _localizedDesc;
        }
    }
    #endregion
}

public class ShopData
{
    /// <summary>
    /// Marker for an id that matches no shop item.
    /// </summary>
    public const int INVALID_ID = -1;

    #region Members
    public int id;
    public string name;
    public string title;
    public string desc;
    public string type;
    public int quantity;
    public int sale_price;
    public string icon;

    #endregion

    private static List<ShopData> _shopItemList = new List<ShopData>();

    public ShopData()
    {
    }

    public static ShopData Get(int shopId)
    {
        return _shopItemList.Find(x => x.id == shopId);
    }

    public static ShopData Get(string name)
    {
        return _shopItemList.Find(x => x.name.Equals(name));
    }

    #region Loaders
    public static void Init(TextAsset textAsset)
    {
        _shopItemList.Clear();
        LoadJson(textAsset);
    }

    /// <summary>
    /// Ignores the textAsset argument and loads "Data/item_shop" from Resources instead. If that
    /// asset is missing it returns with the table left empty, so both Get overloads return null.
    /// </summary>
    private static void LoadJson(TextAsset textAsset)
    {
        TextAsset dataText = Resources.Load<TextAsset>(string.Format("Data/" + "item_shop"));
        if (dataText == null)
        {
            return;
        }
        JSONObject data = new JSONObject(dataText.text);
        // Shop entries sit under the top-level "item_shop" array, and the name and description
        // keys are "item_name" and "description".
        List<JSONObject> QuestList = data["item_shop"].list;
        foreach (JSONObject d in QuestList)
        {
            ShopData newData = new ShopData();
            newData.LoadFrom(d);
            _shopItemList.Add(newData);
        }
    }

    private void LoadFrom(JSONObject obj)
    {
        id = (int)obj["id"].n;
        name = obj["item_name"].str;
        title = obj["title"].str;
        desc = obj["description"].str;
        type = obj["type"].str;
        quantity = (int)obj["quantity"].n;
        sale_price = (int)obj["sale_price"].n;
        icon = obj["icon"].str;
    }
    #endregion
}

public class UpgradeData
{
    #region Members
    public int level;
    public string title;
    public string desc;
    public int costcard;
    public int costgold;

    #endregion

    /// <summary>
    /// Keyed by the level read from each entry's "id" field; each value holds the cost of reaching
    /// that level.
    /// </summary>
    private static Dictionary<int, UpgradeData> _UpgradeMaps = new Dictionary<int, UpgradeData>();
    public const int MAX_LEVEL = 13;

    public UpgradeData()
    {

    }

    /// <summary>
    /// Returns the card cost to go from currentLevl to the next level, read from the entry for
    /// currentLevl + 1. Example: at level 4 it returns the level-5 entry's costcard. It returns -1
    /// when no entry exists for the next level, which callers can treat as no further upgrade.
    /// </summary>
    public static int GetNextCostCard(int currentLevl)
    {
        if (_UpgradeMaps.ContainsKey(currentLevl + 1))
        {
            return _UpgradeMaps[currentLevl + 1].costcard;
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Same lookup as GetNextCostCard, but returns the gold cost, with -1 when the next level is
    /// absent.
    /// </summary>
    public static int GetNextCostGold(int currentLevl)
    {
        if (_UpgradeMaps.ContainsKey(currentLevl + 1))
        {
            return _UpgradeMaps[currentLevl + 1].costgold;
        }
        else
        {
            return -1;
        }
    }

    #region Loaders
    public static void Init(TextAsset textAsset)
    {
        _UpgradeMaps.Clear();
        LoadJson(textAsset);
    }

    private static void LoadJson(TextAsset textAsset)
    {
        JSONObject data = new JSONObject(textAsset.text);
        List<JSONObject> QuestList = data["upgrades"].list;
        foreach (JSONObject d in QuestList)
        {
            UpgradeData newData = new UpgradeData();
            newData.LoadFrom(d);
            // Dictionary.Add throws on a repeated level, so every "id" in the upgrades array must
            // be unique.
            _UpgradeMaps.Add(newData.level, newData);
        }
    }

    private void LoadFrom(JSONObject obj)
    {
        level = (int)obj["id"].n;

        title = obj["upgrade_title"].str;
        desc = obj["upgrade_descr"].str;
        costcard = (int)obj["cost_card"].n;
        costgold = (int)obj["cost_gold"].n;
    }
    #endregion
}

public class WheelData
{
    #region Members
    public int id;
    public string name;
    public string title;
    public string desc;
    public int gem;
    public int gold;
    public string itemChest;
    /// <summary>
    /// Loaded from "chance" but private, with no accessor in this class.
    /// </summary>
    private float chance;
    public string icon;

    #endregion
    private string _localizedTitle = string.Empty;
    private string _localizedDesc = string.Empty;
    public SystemLanguage currentLang = SystemLanguage.Unknown;

    static List<WheelData> _wheelList = new List<WheelData>();

    public WheelData()
    {
    }

    public static WheelData Get(int nId)
    {
        return _wheelList.Find(x => x.id == nId);
    }

    public static WheelData Get(string name)
    {
        return _wheelList.Find(x => x.name.Equals(name));
    }

    #region Loaders
    public static void Init(TextAsset textAsset)
    {
        _wheelList.Clear();
        LoadJson(textAsset);
    }

    private static void LoadJson(TextAsset textAsset)
    {
        JSONObject data = new JSONObject(textAsset.text);
        List<JSONObject> QuestList = data["wheel"].list;
        foreach (JSONObject d in QuestList)
        {
            WheelData newData = new WheelData();
            newData.LoadFrom(d);
            _wheelList.Add(newData);
        }
    }

    private void LoadFrom(JSONObject obj)
    {
        id = (int)obj["id"].n;
        name = obj["name"].str;
        title = obj["title"].str;
        desc = obj["description"].str;
        gem = (int)obj["gem"].n;
        gold = (int)obj["gold"].n;
        // The wheel's item reward is a single string, stored in itemChest.
        itemChest = obj["item_reward"].str;
        chance = (float)obj["chance"].n;
        icon = obj["icon"].str;
    }
    #endregion

    #region Accessors
    public string Title
    {
        get
        {
            if (string.IsNullOrEmpty(_localizedTitle) || currentLang != LocalizationData.language)
            {
                _localizedTitle = LocalizationData.Get(title);
            }
            return _localizedTitle;
        }
    }

    public string Desc
    {
        get
        {
            if (string.IsNullOrEmpty(_localizedDesc) || currentLang != LocalizationData.language)
            {
                _localizedDesc = LocalizationData.Get(desc);
            }
            return _localizedDesc;
        }
    }
    #endregion
}

#region Helpers
/// <summary>
/// Orders ItemData by ascending Position for List.Sort and similar APIs. Equal positions compare as
/// 0, so their relative order depends on the sort used.
/// </summary>
public class ItemDataSortByPos : IComparer<ItemData>
{
    public int Compare(ItemData a, ItemData b)
    {
        if (a.Position == b.Position) return 0;
        else if (a.Position > b.Position) return 1;
        else return -1;
    }
}

public class ItemData
{
    #region Members
    public int ItemId { get; set; }
    public int ItemCode { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string DisplayQuantity { get; set; }
    public float ListPrice { get; set; }
    public float SalePrice { get; set; }
    public string RewardTypeCode { get; set; }
    public double RewardMin { get; set; }
    public int Stock { get; set; }
    public int Position { get; set; }
    #endregion
}

/// <summary>
/// Tracks progress through tutorial parts. Each part's step count is stored in PlayerPrefs under
/// "FTUE_PART_{partno}". Current always points at the first unfinished part in list order, or is
/// null when all parts are done or tutorials are ignored.
/// </summary>
public class FTUE
{
    #region Consts
    public const int NONE = -1;
    public const int STAGE1 = 1;
    public const int PART1 = 101;
    public const int PART2 = 102;
    public const int PART_ABILITY = 103;
    public const int PART_UPGRADE = 110;

    public const int STEP1 = 1;
    public const int STEP2 = 2;
    public const int STEP3 = 3;
    public const int STEP4 = 4;
    public const int STEP5 = 5;
    public const int STEP6 = 6;
    public const int STEP7 = 7;
    public const int STEP8 = 8;
    public const int STEP9 = 9;
    public const int STEP10 = 10;
    public const int STEP11 = 11;
    public const int STEP12 = 12;
    public const int STEP13 = 13;
    public const int STEP14 = 14;
    public const int STEP15 = 15;
    #endregion

    public static bool HPChatPlayedOnce = false;
    public static FTUE Current = null;
    /// <summary>
    /// Set to the first opponent creature of the part that becomes Current, when that part has any.
    /// </summary>
    public static int LastCreatureId = -1;

    private static List<FTUE> _ftues = new List<FTUE>();

    /// <summary>
    /// Set once by Init; when true, Init leaves Current null so no tutorial step is offered.
    /// </summary>
    private static bool _ignoreFTUE = false;
    /// <summary>
    /// Makes Init run only once per session; later calls return without reading the new parts.
    /// </summary>
    private static bool _initialized = false;

    public int partno;
    public int currentsteps;
    public int maxsteps;
    public List<int> localcreatures = new List<int>();
    public List<int> oppcreatures = new List<int>();
    public FTUEPlace place;
    public string playerName;

    /// <summary>
    /// Overwritten by Init with the number of parts. The loops in Init, Save and ResetAll use it as
    /// the bound for _ftues.
    /// </summary>
    public static int MAX_FTUE = 3;
    public static int[] PART1_ITEMS = { 0, 3, 1, 0, 2, 4, 0, 3, 3, 4, 3, 1, 0, 1, 2, 1, 3, 0, 4, 4, 2, 3, 1, 3, 1, 2, 3, 4, 0, 0, 3, 2, 0, 1, 0, 3, 4, 2, 2, 1, 2, 4, 1, 3, 1, 4, 4, 1, 0, 4, 1, 2, 3, 0, 2, 4, 1, 2, 3, 2, 3, 0, 1, 2 };
    public static int[] PART1_POWERGEM_ITEMS = { 3, 2, 3, 5, 2, 1, 3, 0, 2, 3, 4, 5, 2, 1, 2, 3, 1, 3, 5, 2, 1, 3, 1, 3, 3, 5, 1, 5, 5, 3, 2, 4, 1, 4, 2, 3, 2, 1, 3, 2, 2, 3, 2, 2, 4, 1, 4, 4, 2, 1, 3, 2, 2, 4, 2, 1, 3, 2, 4, 1, 1, 4, 2, 4 };
    public static int[] PART_ABILITY_ITEMS = { 1, 0, 2, 0, 3, 1, 3, 0, 2, 0, 4, 0, 2, 1, 1, 3, 0, 3, 4, 2, 3, 4, 0, 3, 0, 2, 1, 2, 0, 2, 1, 4, 1, 4, 2, 1, 0, 1, 3, 2, 2, 3, 4, 3, 4, 2, 0, 4, 2, 1, 3, 0, 3, 0, 2, 0, 3, 2, 4, 3, 1, 4, 2, 4 };

    public static int[] PART_ZAP_ITEMS = { 3, 0, 3, 1, 0, 1, 3, 0, 2, 0, 2, 1, 0, 3, 2, 3, 0, 3, 1, 0, 3, 1, 3, 3, 0, 2, 4, 0, 1, 0, 1, 4, 1, 4, 2, 3, 0, 1, 3, 2, 2, 3, 4, 3, 4, 2, 0, 4, 2, 1, 4, 0, 3, 0, 2, 0, 3, 0, 3, 0, 1, 4, 2, 4 };

    public static int[] PART3_ITEMS = { 3, 2, 3, 0, 2, 1, 3, 0, 2, 3, 4, 0, 2, 1, 2, 3, 1, 3, 0, 2, 1, 3, 1, 3, 3, 4, 1, 0, 1, 0, 2, 4, 1, 4, 2, 3, 2, 1, 3, 2, 2, 3, 2, 2, 4, 2, 4, 4, 2, 1, 3, 2, 2, 4, 2, 1, 3, 2, 4, 1, 1, 4, 2, 4 };

    public static int[] PART5_ITEMS = { 1, 0, 2, 0, 3, 1, 3, 0, 2, 0, 4, 0, 2, 1, 0, 3, 0, 3, 4, 2, 3, 3, 0, 3, 0, 2, 1, 2, 1, 2, 1, 4, 1, 4, 2, 3, 0, 1, 3, 2, 2, 3, 4, 3, 4, 2, 0, 4, 2, 1, 3, 0, 3, 0, 2, 0, 3, 2, 4, 3, 1, 4, 2, 4 };


    public static int[] PART7_ITEMS = { 3, 2, 3, 0, 2, 1, 3, 0, 2, 3, 4, 0, 2, 1, 2, 3, 1, 3, 0, 2, 1, 3, 1, 3, 3, 2, 1, 0, 1, 0, 2, 4, 1, 4, 2, 3, 2, 1, 3, 2, 2, 3, 2, 2, 4, 2, 4, 4, 2, 1, 3, 2, 2, 4, 2, 1, 3, 2, 4, 1, 1, 4, 2, 4 };

    #region Prop
    /// <summary>
    /// Part number of Current, or NONE (-1) when no tutorial part is active.
    /// </summary>
    public static int CURRENTPART
    {
        get
        {
            if (Current == null)
                return NONE;
            else
                return Current.partno;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// True only for the step right after the saved one. Example: with currentsteps 3, Available(4)
    /// is true while Available(3) and Available(5) are false. Always false when there is no
    /// Current.
    /// </summary>
    public static bool Available(int steps)
    {
        if (Current == null)
        {
            return false;
        }
        else if ((Current.currentsteps + 1) == steps)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public static void Init(List<FTUEPart> parts, bool ignoreFTUE)
    {
        if (_initialized)
        {
            return;
        }

        _ignoreFTUE = ignoreFTUE;

        MAX_FTUE = parts.Count;
        for (int i = 0; i < parts.Count; i++)
        {
            FTUE f = new FTUE();
            f.partno = parts[i].stage;
            // Saved progress for this part, defaulting to 0 when PlayerPrefs has no key yet.
            f.currentsteps = PlayerPrefs.GetInt(string.Format("FTUE_PART_{0}", f.partno), 0);
            // A part counts as finished once currentsteps reaches the number of configured steps.
            f.maxsteps = parts[i].steps.Count;

            foreach (int lc in parts[i].localCreatures)
            {
                f.localcreatures.Add(lc);
            }

            foreach (int oc in parts[i].tutCreatures)
            {
                f.oppcreatures.Add(oc);
            }

            f.playerName = parts[i].playerName;

            _ftues.Add(f);
        }

        // Part objects are still built when tutorials are ignored, so ResetAll and the lookups
        // keep working, but no part becomes Current.
        if (_ignoreFTUE)
        {
            Current = null;
            _initialized = true;
            return;
        }

        for (int i = 0; i < MAX_FTUE; i++)
        {
            if (_ftues[i].currentsteps >= _ftues[i].maxsteps)
                continue;

            Current = _ftues[i];

            // A part left unfinished mid-way restarts from step 0. Save writes that 0 back to
            // PlayerPrefs right away.
            if (Current.currentsteps != 0)
            {
                Save(0);
            }

            if (Current.oppcreatures.Count > 0)
            {
                FTUE.LastCreatureId = Current.oppcreatures[0];
            }

            break;
        }

        _initialized = true;
    }

    /// <summary>
    /// Stores the step count in memory and in PlayerPrefs for the current part. Once steps reaches
    /// maxsteps, Current moves to the first unfinished part, scanning from index 0. Example: with
    /// maxsteps 5, Save(5) finishes the part and picks the next one, or sets Current to null if
    /// every part is complete. Does nothing when Current is null.
    /// </summary>
    public static void Save(int steps)
    {
        if (Current != null)
        {
            Current.currentsteps = steps;
            PlayerPrefs.SetInt(string.Format("FTUE_PART_{0}", Current.partno), steps);
            if (Current.currentsteps >= Current.maxsteps)
            {
                Current = null;
                for (int i = 0; i < MAX_FTUE; i++)
                {
                    if (_ftues[i].currentsteps >= _ftues[i].maxsteps)
                        continue;

                    Current = _ftues[i];
                    if (Current.oppcreatures.Count > 0)
                    {
                        FTUE.LastCreatureId = Current.oppcreatures[0];
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Zeroes saved progress for every part and makes the first part Current again. LastCreatureId
    /// is not updated here. With no parts loaded, _ftues[0] throws.
    /// </summary>
    public static void ResetAll()
    {
        for (int i = 0; i < MAX_FTUE; i++)
        {
            PlayerPrefs.SetInt(string.Format("FTUE_PART_{0}", _ftues[i].partno), 0);
            _ftues[i].currentsteps = 0;
        }
        Current = _ftues[0];
    }

    #endregion
}

/// <summary>
/// Result of one gacha draw: how many copies of a creature were received, plus the player's current
/// stats for that creature.
/// </summary>
public class GachaCreature
{
    public string name;
    public string title;
    public CreatureData cData;
    public int getCount;
    public int totalCount;
    public int level;

    /// <summary>
    /// Reads the creature from the signed-in user's collection. If the user does not own it, title,
    /// cData and level stay at their defaults and totalCount is 0.
    /// </summary>
    public GachaCreature(string n, int c)
    {
        UserCreature user = AccountManager.CurrentUser.GetCreature(n);
        name = n;
        getCount = c;
        if (user != null)
        {
            title = user.Title;
            cData = user.cData;
            totalCount = user.count;
            level = user.level;
        }
    }

    /// <summary>
    /// Variant that builds a fresh UserCreature instead of reading the account, so the display does
    /// not depend on what the player owns.
    /// </summary>
    public GachaCreature(string n, int c, bool ftue)
    {
        UserCreature user = new UserCreature(n, 0, 1);
        name = n;
        getCount = c;
        if (user != null)
        {
            title = user.Title;
            cData = user.cData;
            totalCount = user.count;
            level = user.level;
        }
    }

    /// <summary>
    /// Copies held after the draw. Example: totalCount 3 and getCount 2 give 5.
    /// </summary>
    public int CurrentCount
    {
        get
        {
            return totalCount + getCount;
        }
    }
}
#endregion
