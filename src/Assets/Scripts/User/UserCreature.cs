/*
 * Holds an owned creature's name, count and level. cData, rarity and Title are looked up from name
 * and level on each read, so LevelUp changes them at once.
 */
using System;
using UnityEngine;

public class UserCreature
{
	public string name;
	public int count;
	public int level;
	public bool isNew;
	public bool killed;

	public UserCreature()
	{
	}

	public UserCreature(string creatureName, int nCount, int nLevel)
	{
		name = creatureName;
		count = nCount;
		level = nLevel;
	}

	public CreatureData cData
	{
		get { return CreatureData.Get(name, level); }
	}

	public int rarity
	{
		get { return cData.rarity; }
	}

	public string Title
	{
		get { return cData.Title; }
	}

	public void SetNew(bool bNew)
	{
		isNew = bNew;
		// Saves the creature's JSON to PlayerPrefs with its name as the key.
		PlayerPrefs.SetString(name, ToJson());
	}

	public void LevelUp()
	{
		level++;
	}

	public UserCreature Copy()
	{
		// Each field is a value or a string, so the copy changes independently.
		return (UserCreature)MemberwiseClone();
	}

	public void From(JSONObject obj)
	{
		name = obj["name"].str;
		count = (int)obj["count"].n;
		level = (int)obj["level"].n;
		isNew = (int)obj["new"].n == 1;
	}

	public string ToJson()
	{
		JSONObject obj = new JSONObject();
		obj.AddField("name", name);
		obj.AddField("count", count);
		obj.AddField("level", level);
		obj.AddField("new", isNew ? 1 : 0);
		return obj.ToString();
	}
}
