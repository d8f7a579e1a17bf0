/*
 * Keeps a static table of obstacle definitions parsed from the "obstacles" array of a JSON asset,
 * and serves lookups by id or by name. Init clears the table and fills it through LoadJson and
 * LoadFrom. LoadFrom also maps the element word in the type field to an obstacle ITEM_TYPE. The
 * Title, Desc, StatDesc and TutorialDesc properties cache localized text fetched with the stored
 * keys.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ObstacleData
{
	// ------------------------------------------------------
	// public member methods
	// ------------------------------------------------------
	public ObstacleData()
	{
	}


	/// <summary>
	/// Both lookups scan the list and return the first match, or null when there is none, e.g.
	/// before Init has run.
	/// </summary>
	public static ObstacleData Get (int nId)
	{
		return _obstacleList.Find (x => x.id == nId);
	}

	public static ObstacleData Get (string name)
	{
		return _obstacleList.Find (x => x.name.Equals (name));
	}

	/// <summary>
	/// Clearing first means re-running Init replaces the data instead of adding to it.
	/// </summary>
	public static void Init (TextAsset textAsset)
	{
		_obstacleList.Clear ();
		LoadJson (textAsset);
	}

	static void LoadJson (TextAsset textAsset)
	{
		JSONObject j = new JSONObject (textAsset.text);
		List<JSONObject> list = j ["obstacles"].list;
		foreach (JSONObject obj in list) {
			ObstacleData obstacleData = new ObstacleData ();
			obstacleData.LoadFrom (obj);
			_obstacleList.Add (obstacleData);
		}
	}

	void LoadFrom (JSONObject obj)
	{
		id = (int)obj ["id"].n;
		name = obj ["name"].str;
		title = obj ["title"].str;
		desc = obj ["desc"].str;
		// The raw type string is kept and also translated, e.g. "water" becomes OBSTACLE_FREEZE1.
		type = obj ["type"].str;
		obstacle_type = GetItemType (type);
		unlock_level = (int)obj ["unlock_level"].n;
		// The JSON key read here is stat_descr.
		stat_desc = obj ["stat_descr"].str;
		tutorial_desc = obj ["tutorial_desc"].str;
		count = (int)obj ["count"].n;
		icon_symbol = obj ["icon_symbol"].str;
		icon_bg = obj ["icon_bg"].str;
	}

	// ------------------------------------------------------
	// public member variables
	// ------------------------------------------------------
	public int id;
	public string idName;
	public string name;
	public string title;
	public string desc;
	public string type;
	public ITEM_TYPE obstacle_type;
	public int unlock_level;
	public string stat_desc;
	public string tutorial_desc;
	public int count;
	public string icon_symbol;
	public string icon_bg;

	// ------------------------------------------------------
	// private member variables
	// ------------------------------------------------------
	static List<ObstacleData> _obstacleList = new List<ObstacleData> ();

	string _localizedTitle = string.Empty;
	string _localizedDesc = string.Empty;
	string _localizedStatDesc = string.Empty;
	string _localizedTutorialDesc = string.Empty;

	/// <summary>
	/// Never assigned in this class, but compared against LocalizationData.language by every
	/// localized property.
	/// </summary>
	public SystemLanguage currentLang = SystemLanguage.Unknown;

	// ------------------------------------------------------
	// private member methods
	// ------------------------------------------------------
	ITEM_TYPE GetItemType (string str)
	{
		// Maps an element word to its obstacle item type. Any other string, including null, falls
		// through and returns NONE.
		switch (str) {
		case "warmth":
			return ITEM_TYPE.OBSTACLE_FIRE;
		case "life":
			return ITEM_TYPE.OBSTACLE_GUARD;
		case "solar":
			return ITEM_TYPE.OBSTACLE_CLOUD;
		case "earth":
			return ITEM_TYPE.OBSTACLE_BOULDER;
		case "water":
			return ITEM_TYPE.OBSTACLE_FREEZE1;
		case "wind":
			return ITEM_TYPE.OBSTACLE_ZAP;
		}
		return ITEM_TYPE.NONE;
	}

	/// <summary>
	/// Each localized property fetches from LocalizationData again when its cache is empty or
	/// currentLang differs from the current language.
	/// </summary>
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

	public string StatDesc {
		get {
			if (string.IsNullOrEmpty (_localizedStatDesc) || currentLang != LocalizationData.language) {
				_localizedStatDesc = LocalizationData.Get (stat_desc);
			}
			return _localizedStatDesc;
		}
	}

	public string TutorialDesc {
		get {
			if (string.IsNullOrEmpty (_localizedTutorialDesc) || currentLang != LocalizationData.language) {
				_localizedTutorialDesc = LocalizationData.Get (tutorial_desc);
			}
			return _localizedTutorialDesc;
		}
	}
}
