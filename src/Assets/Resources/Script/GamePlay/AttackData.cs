/*
 * Loads attack specials from the "attacks" array of a JSON text asset into a static list, which
 * Init clears and refills. It answers lookups by AttackSpecial value or special string, and can
 * return the whole list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AttackData
{
	public int id;
	public string special;
	public string title;
	public string desc;
	public int timers;

    private static List<AttackData> _attackList = new List<AttackData>();

	public AttackData()
	{
	}

	public static AttackData Get(AttackSpecial type)
	{
		// Compares the enum's integer value with each entry's id, so AttackSpecial values must
		// equal the JSON ids. Returns null when nothing matches.
		return _attackList.Find(x => x.id == (int)type);
	}

	public static int GetTimers(AttackSpecial type)
	{
		AttackData item = _attackList.Find(x => x.id == (int)type);
		if (item == null)
		{
			return 0; // No need to decrement timer so return 0
		}
		return item.timers;
	}

	public static AttackData Get(string special)
	{
		return _attackList.Find(x => x.special.Equals(special));
	}

	public static List<AttackData> GetAll()
	{
		return _attackList;
	}

	public static void Init(TextAsset textAsset)
	{
		_attackList.Clear();
		LoadJson(textAsset);
	}

    private static void LoadJson(TextAsset textAsset)
    {
        JSONObject attacksObj = new JSONObject(textAsset.text);
        foreach (JSONObject attackObj in attacksObj["attacks"].list)
        {
            AttackData item = new AttackData();
            item.LoadFrom(attackObj);
            _attackList.Add(item);
        }
    }

	private void LoadFrom(JSONObject obj)
	{
		id = (int)obj["id"].n;
		special = obj["special"].str;
		title = obj["title"].str;
		desc = obj["description"].str;
		timers = (int)obj["timers"].n;
	}
}
