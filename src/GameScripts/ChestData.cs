/*
 * Holds chest definitions read from the "chests" array of a JSON text asset and finds them by id,
 * by name, or by name plus tier bonus. Init empties the shared static list and LoadJson refills
 * it, building one object per entry through LoadFrom. Lookups therefore see only the last asset
 * loaded and find nothing before Init runs. Title and Desc turn the stored keys into text for the
 * current language through LocalizationData.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class ChestData
{
    public const int INVALID_ID = -1;
    public int id;
    public string name;
    public string title;
    public string desc;
    public string icon;
    public string model;
    public int tierbonus;
    public int starcost;
    public int cooltime;
    public int card_min;
    public int card_max;
    public int gem_min;
    public int gem_max;
    public int gold_min;
    public int gold_max;
    /// <summary>
    /// Six weights, filled from the JSON keys rarity_0 through rarity_5 in index order; LoadFrom
    /// writes exactly six, so the array length must stay 6.
    /// </summary>
    public float[] rarity = new float[6];
    private string _localizedTitle = string.Empty;
    private string _localizedDesc = string.Empty;
    public SystemLanguage currentLang = SystemLanguage.Unknown;

    public static ChestData Get(int id)
    {
        // List.Find returns the first match, so with duplicate ids the earlier entry wins; null
        // comes back when none matches.
        return _chestList.Find(x => x.id == id);
    }
    public static ChestData Get(string name)
    {
        return _chestList.Find(x => x.name.Equals(name));
    }
    public static ChestData Get(string name, int tier_bonus)
    {
        // Name and tier bonus must both match, so the same chest name can appear once per tier
        // bonus value.
        return _chestList.Find(x => (x.name.Equals(name) && x.tierbonus == tier_bonus));
    }
    public static ChestData GetRandom()
    {
        int randomIndex = UnityRandom.Range(0, _chestList.Count);
        return _chestList[randomIndex];
    }
    public static void Init(TextAsset textAsset)
    {
        _chestList.Clear();
        LoadJson(textAsset);
    }
    static void LoadJson(TextAsset textAsset)
    {
        var json = new JSONObject(textAsset.text);
        foreach (JSONObject item in json["chests"].list)
        {
            ChestData data = new ChestData();
            data.LoadFrom(item);
            _chestList.Add(data);
        }
    }
    public int GetRandomGold()
    {
        return UnityRandom.Range(gold_min, gold_max);
    }

    void LoadFrom(JSONObject obj)
    {
        // JSON numbers are cast to int, dropping any fraction, e.g. 2.9 becomes 2.
        this.id = (int)obj["id"].n;
        this.name = obj["name"].str;
        this.title = obj["title"].str;
        this.desc = obj["description"].str;
        this.icon = obj["icon"].str;
        this.model = obj["model"].str;
        this.tierbonus = (int)obj["tier_bonus"].n;
        this.starcost = (int)obj["star_cost"].n;
        this.cooltime = (int)obj["cooltime"].n;
        this.card_min = (int)obj["card_min"].n;
        this.card_max = (int)obj["card_max"].n;
        this.gem_min = (int)obj["gem_min"].n;
        this.gem_max = (int)obj["gem_max"].n;
        this.gold_min = (int)obj["gold_min"].n;
        this.gold_max = (int)obj["gold_max"].n;
        for (int ii = 0; ii < 6; ii ++)
        {
            string str = "rarity_"+ii;
            rarity[ii] = (float)obj[str].n;
        }
    }
    
    public string Title
    {
        get
        {
            // Looks the key up again when nothing is cached yet or when currentLang differs from
            // the active language; a key with no entry comes back unchanged from
            // LocalizationData.Get, so the raw key is shown.
            if (string.IsNullOrEmpty(_localizedTitle) || this.currentLang != LocalizationData.language)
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
            if (string.IsNullOrEmpty(_localizedDesc) || this.currentLang != LocalizationData.language)
            {
                _localizedDesc = LocalizationData.Get(desc);
            }
            return _localizedDesc;
        }
    }

    static List<ChestData> _chestList = new List<ChestData>();
    static int totalchance = 0;

}
