/*
 * Loads creature records from the "creatures" array of a JSON asset and serves them by id, by name
 * and level, or at random. LoadJson keeps three static collections in step: a flat list of every
 * record, a map from each name to its records across levels, and a pool of distinct names for
 * random picks. Init clears all three before loading, so lookups reflect only the last asset
 * given. Title and Desc resolve localized text through LocalizationData, and ChargeColor maps the
 * type string to a colour.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class CreatureData
{
    public const int INVALID_ID = -1;
    public int id;
    public string name;
    public string title;
    public string desc;
    public int level;
    public int rarity;
    public string type;
    public string archetype;
    public int attack;
    public int attack_layout;
    public int defense;
    public int hp;
    public string active;
    public string passive;
    public string icon;
    public string coin;
    public string model;
    public string model2d;
    public int is_pvp;
    public int is_active;
    private string _localizedTitle = string.Empty;
    private string _localizedDesc = string.Empty;
    public SystemLanguage currentLang = SystemLanguage.Unknown;

    public static CreatureData Get(int creatureId)
    {
        return _creatureList.Find(x => x.id == creatureId);
    }
    /// <summary>
    /// Searches the records sharing this name for the given level and returns null when none has
    /// it. A name with no active record never gets a map entry and falls back to the creature_llama
    /// records; the indexer throws KeyNotFoundException if that name is absent too.
    /// </summary>
    public static CreatureData Get(string name, int lv = 1)
    {
        if(_creatureMaps.ContainsKey(name))
        {
            return _creatureMaps[name].Find(x => x.level == lv);
        }

        return _creatureMaps["creature_llama"].Find(x => x.level == lv);
    }

    public static List<string> GetAllNames()
    {
        // Hands out the live list, not a copy, so changes by a caller alter later random picks;
        // CreatureUnlockData copies it before removing names.
        return _creatureNames;
    }

    public static string GetRandom()
    {
        return _creatureNames[UnityRandom.Range(0, _creatureNames.Count)];
    }

    public static string RandomSprite
    {
        get {
            return _creatureList[UnityRandom.Range(0, _creatureList.Count)].model2d;
        }
    }

    public static CreatureData RandomCreature()
    {
        int randomIndex = UnityRandom.Range(0, _creatureList.Count);
        return _creatureList[randomIndex];
    }

    public static string RandomTexture
    {
        get {
            return "Prefabs/Creatures/Coins/avatar_coin_question";
        }
    }

    public static List<CreatureData> GetAll()
    {
        return _creatureList;
    }

    public static void Init(TextAsset textAsset)
    {
        _creatureList.Clear();
        _creatureMaps.Clear();
        _creatureNames.Clear();
        LoadJson(textAsset);
    }
    static void LoadJson(TextAsset textAsset)
    {
        var json = new JSONObject(textAsset.text);
        foreach (JSONObject item in json["creatures"].list)
        {
            CreatureData data = new CreatureData();
            data.LoadFrom(item);
            _creatureList.Add(data);
            // Once a name is in the map, every later record with that name is appended, whether it
            // is active or not.
            if (_creatureMaps.ContainsKey(data.name))
            {
                _creatureMaps[data.name].Add(data);
            }
            else
            {
                List<CreatureData> list = new List<CreatureData>();
                list.Add(data);
                // A name gets its map entry only from an active record; an inactive one is dropped
                // here, and the next record with the same name lands in this branch again.
                if(data.is_active == 1)
                    _creatureMaps.Add(data.name, list);

                // Names join the random pool only from active records with id 100 or above, and
                // only when their map entry is created, so each name appears at most once. For
                // example, if the first active record for a name has id 42, the name is mapped but
                // never pooled.
                if (data.id >= 100 && data.is_active == 1)
                    _creatureNames.Add(data.name);
            }

        }
    }

    void LoadFrom(JSONObject obj)
    {
        this.id = (int)obj["id"].n;
        this.name = obj["name"].str;
        this.title = obj["title"].str;
        this.desc = obj["desc"].str;
        this.level = (int)obj["level"].n;
        this.rarity = (int)obj["rarity"].n;
        this.type = obj["type"].str;
        this.archetype = obj["archetype"].str;
        this.attack = (int)obj["attack"].n;
        this.attack_layout = (int)obj["attack_layout"].n;
        this.defense = (int)obj["defense"].n;
        this.hp = (int)obj["hp"].n;
        this.active = obj["active"].str;
        this.passive = obj["passive"].str;
        this.icon = obj["icon"].str;
        this.coin = obj["coin"].str;
        this.model = obj["model"].str;
        this.model2d = obj["2d_model"].str;
        this.is_pvp = (int)obj["is_pvp"].n;
        this.is_active = (int)obj["is_active"].n;
    }

    public string Title
    {
        get
        {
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

    public Color ChargeColor
    {
        get
        {
            // Any type other than these six, null included, gives white.
            switch (this.type)
            {
                case "wind": return PowerUpItem.COLOR_WIND;
                case "life": return PowerUpItem.COLOR_LIFE;
                case "warmth": return PowerUpItem.COLOR_WARMTH;
                case "solar": return PowerUpItem.COLOR_SOLAR;
                case "water": return PowerUpItem.COLOR_WATER;
                case "earth": return PowerUpItem.COLOR_EARTH;
            }
            return Color.white;
        }
    }

    public string RandomCoin
    {
        get
        {
            return "Prefabs/Creatures/Coins/avatar_coin_question";
        }
    }
    
    static List<CreatureData> _creatureList = new List<CreatureData>();
    static Dictionary<string, List<CreatureData>> _creatureMaps = new Dictionary<string, List<CreatureData>>();
    static List<string> _creatureNames = new List<string>();
}
