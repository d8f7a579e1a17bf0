/*
 * Loads PvE map regions from the "pve_map" array and finds the region a player level belongs to.
 * The list is expected in ascending level_req order. Get and SetCurrent walk it and stop at the
 * first entry whose requirement exceeds the level. LoadJson also sets PvEData.PVE_MAX_STAGE to ten
 * stages per map.
 */
using System.Collections.Generic;
using UnityEngine;

public class PveMapReward
{
	public string creature;
	public int level;
}

public class PvEMapData
{

	// ------------------------------------------------------
	// public member methods
	// ------------------------------------------------------
	public PvEMapData()
	{
	}


	/// <summary>
	/// Leaves Current unchanged when the list is empty or the level is below the first requirement.
	/// </summary>
	public static void SetCurrent (int nLevel)
	{
		for (int i = 0; i < _pveMapList.Count; i++) {
			if (nLevel >= _pveMapList [i].level_req) {
				Current = _pveMapList [i];
			} else {
				break;
			}
		}
	}

	/// <summary>
	/// Example with level_req values 1, 10 and 20: level 15 passes the first two entries and stops
	/// at the third, so the second is returned. Level 0 returns null.
	/// </summary>
	public static PvEMapData Get (int nLevel)
	{
		PvEMapData mapData = null;
		for (int i = 0; i < _pveMapList.Count; i++) {
			if (nLevel >= _pveMapList [i].level_req) {
				mapData = _pveMapList [i];
			} else {
				return mapData;
			}
		}
		return mapData;
	}

	public static List<PvEMapData> GetAll ()
	{
		return _pveMapList;
	}

	public static void Init (TextAsset textAsset)
	{
		_pveMapList.Clear ();
		LoadJson (textAsset);
	}

	static void LoadJson (TextAsset textAsset)
	{
		JSONObject j = new JSONObject (textAsset.text);
		List<JSONObject> list = j ["pve_map"].list;
		foreach (JSONObject obj in list) {
			PvEMapData pveMapData = new PvEMapData ();
			pveMapData.LoadFrom (obj);
			_pveMapList.Add (pveMapData);
		}

		// For example, 30 map entries give a maximum of 300 stages.
		PvEData.PVE_MAX_STAGE = _pveMapList.Count * 10;
	}

	void LoadFrom (JSONObject obj)
	{
		id = (int)obj ["id"].n;
		name = obj ["name"].str;
		title = obj ["title"].str;
		desc = obj ["desc"].str;
		level_req = (int)obj ["level_req"].n;
		map = obj ["map"].str;
		// Each reward entry names a creature and its level. A missing reward array leaves rewards
		// empty.
		if (obj ["reward"].IsArray) {
			foreach (JSONObject item in obj["reward"].list) {
				string creature = item ["reward"].str;
				int lv = (int)item ["reward_level"].n;
				PveMapReward reward = new PveMapReward () { creature = creature, level = lv };
				rewards.Add (reward);
			}
		}
	}

	// ------------------------------------------------------
	// public member variables
	// ------------------------------------------------------
	public int id;
	public string name;
	public string title;
	public string desc;
	public int level_req;
	public string map;
	public List<PveMapReward> rewards = new List<PveMapReward> ();

	// ------------------------------------------------------
	// public static variables
	// ------------------------------------------------------

	public static PvEMapData Current = null;

	string _localizedTitle = string.Empty;
	string _localizedDesc = string.Empty;

	public SystemLanguage currentLang = SystemLanguage.Unknown;

	public string Title {
		get {
			if (string.IsNullOrEmpty (_localizedTitle) || currentLang != LocalizationData.language) {
				_localizedTitle = LocalizationData.Get (title);
			}
			return _localizedTitle;
		}
	}

	public string Desc {
		get {
			if (string.IsNullOrEmpty (_localizedDesc) || currentLang != LocalizationData.language) {
				_localizedDesc = LocalizationData.Get (desc);
			}
			return _localizedDesc;
		}
	}

	static List<PvEMapData> _pveMapList = new List<PvEMapData> ();
}
