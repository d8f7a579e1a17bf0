/*
 * Loads modifier definitions from the "modifiers" array of a JSON asset into a static list, which
 * Init clears first, and looks them up by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class ModifierData
{
    public int id;
    public string name;
    public string title;
    public string desc;
    public int variable;
    public string icon;

    public static ModifierData Get(string name)
    {
        // Returns the first entry with this name, or null if none matches.
        return _modifierList.Find(x => x.name.Equals(name));
    }
    public static List<ModifierData> GetAll()
    {
        // Returns the live list, so a caller that changes it also changes what Get finds.
        return _modifierList;
    }
    public static void Init(TextAsset textAsset)
    {
        _modifierList.Clear();
        LoadJson(textAsset);
    }
    static void LoadJson(TextAsset textAsset)
    {
        var json = new JSONObject(textAsset.text);
        foreach (JSONObject item in json["modifiers"].list)
        {
            ModifierData data = new ModifierData();
            data.LoadFrom(item);
            _modifierList.Add(data);
        }
    }
    void LoadFrom(JSONObject obj)
    {
        this.id = (int)obj["id"].n;
        this.name = obj["name"].str;
        this.title = obj["title"].str;
        this.desc = obj["desc"].str;
        this.variable = (int)obj["variable"].n;
        this.icon = obj["icon"].str;
    }

    static List<ModifierData> _modifierList = new List<ModifierData>();
}
