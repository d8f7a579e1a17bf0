/*
 * Reads HP entries from the "hp" array of a JSON asset, each with an id, an icon and a list of
 * layout numbers, whose sum LoadFrom keeps in total. It also returns fixed prefab paths for tiles.
 * Get finds an entry by id once Init has loaded the asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class HPData
{
    public int id;
    public int total;
    public string icon;
    public List<int> layouts = new List<int>();

    public static HPData Get(int hp)
    {
        return _hpList.Find(x => x.id == hp);
    }
    public static string GetAIPrefab()
    {
        return "Prefabs/Tiles/AI/ai_hp";
    }
    public static string GetAIFlyingPrefab()
    {
        return "Prefabs/Flyingitems/AI/ai_flying_hp";
    }
    public static string GetPrefab(HP_TYPE type)
    {
        switch (type)
        {
            // Only HP_1 has a path; any other type gets an empty string.
            case HP_TYPE.HP_1: return "Prefabs/Tiles/attack_1";
        }
        return string.Empty;
    }

    public static string GetAttackPrefab(ATTACK_TYPE attType)
    {
        // Block PvE levels always get the block-break prefab; every other case returns the
        // attack_1 path.
        if(PvEData.Current != null && PvEData.Current.IsBlockPvE())
        {
            return "Prefabs/Tiles/attack_block_break";
        }
        attType = (ATTACK_TYPE)UnityRandom.Range(0,3);

        switch (attType) {
            case ATTACK_TYPE.BOMB: return "Prefabs/Tiles/attack_1";
        }
        return "Prefabs/Tiles/attack_1";
    }

    public static void Init(TextAsset textAsset)
    {
        _hpList.Clear();
        LoadJson(textAsset);
    }
    static void LoadJson(TextAsset textAsset)
    {
        var json = new JSONObject(textAsset.text);
        foreach (JSONObject item in json["hp"].list)
        {
            HPData data = new HPData();
            data.LoadFrom(item);
            _hpList.Add(data);
        }
    }

    void LoadFrom(JSONObject obj)
    {
        this.id = (int)obj["id"].n;       
        foreach (var layout in obj["data"].list)
        {
            int layout2 = (int)layout.n;
            // For example, data [2, 3, 1] gives layouts 2, 3, 1 and total 6.
            this.total += layout2;
            this.layouts.Add(layout2);
        }

        this.icon = obj["icon"].str;

    }

    static List<HPData> _hpList = new List<HPData>();
}
