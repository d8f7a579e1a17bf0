/*
 * Builds a static table of objective definitions from JSON and looks them up by name. Init clears
 * the table and hands the asset to LoadJson. LoadJson turns each entry of the "objectives" array
 * into an instance through LoadFrom, which maps the string type and variable fields onto
 * OBJECTIVE_TYPE and ITEM_TYPE values. Get searches the shared table, so Init must have run first.
 * The Title and Desc properties fetch localized text for the stored keys when it is needed.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ObjectiveData
{

	// ------------------------------------------------------
	// public member methods
	// ------------------------------------------------------
	public ObjectiveData()
	{
	}


	/// <summary>
	/// Scans the list in order and returns the first entry whose name equals the argument, or null
	/// when none matches or the table is empty.
	/// </summary>
	public static ObjectiveData Get (string name)
	{
		return _objectiveList.Find (x => x.name.Equals (name));
	}

	/// <summary>
	/// Clearing first means a repeated Init replaces the table rather than appending duplicate
	/// entries.
	/// </summary>
	public static void Init (TextAsset textAsset)
	{
		_objectiveList.Clear ();
		LoadJson (textAsset);
	}

	static void LoadJson (TextAsset textAsset)
	{
		// The Data/objectives resource is only checked for presence. When it is missing, an error
		// is logged and nothing is loaded. The parsed text still comes from the textAsset
		// argument.
		TextAsset textJson = Resources.Load<TextAsset> (string.Format ("Data/objectives"));
		if (textJson == null) {
			Debug.LogError ("Can not load objectives data");
			return;
		}

		JSONObject j = new JSONObject (textAsset.text);
		// Each element of the top-level "objectives" array becomes one ObjectiveData, kept in file
		// order.
		List<JSONObject> list = j ["objectives"].list;
		foreach (JSONObject obj in list) {
			ObjectiveData objectiveData = new ObjectiveData ();
			objectiveData.LoadFrom (obj);
			_objectiveList.Add (objectiveData);
		}
	}

	void LoadFrom (JSONObject obj)
	{
		id = (int)obj ["id"].n;
		name = obj ["name"].str;
		title = obj ["title"].str;
		desc = obj ["desc"].str;
		icon = obj ["icon"].str;
		string objType = obj ["type"].str;
		string variable = obj ["variable"].str;

		// SEESAW is the fallback, so a type string that matches none of the branches below leaves
		// the objective as SEESAW.
		this.type = OBJECTIVE_TYPE.SEESAW;
		if (objType.Equals ("gem")) {
			type = OBJECTIVE_TYPE.GEM;
			// Each gem colour sets both an item type and a numeric color code. An unlisted colour
			// leaves variable at its default and color at 0.
			switch (variable) {
				case "green":
					this.variable = ITEM_TYPE.GEM_LIFE;
					this.color = 2;
					break;
				case "blue":
					this.variable = ITEM_TYPE.GEM_WATER;
					this.color = 5;
					break;
				case "purple":
					this.variable = ITEM_TYPE.GEM_WIND;
					this.color = 1;
					break;
				case "red":
					this.variable = ITEM_TYPE.GEM_WARMTH;
					this.color = 3;
					break;
				case "orange":
					this.variable = ITEM_TYPE.GEM_EARTH;
					this.color = 6;
					break;
				case "yellow":
					this.variable = ITEM_TYPE.GEM_SOLAR;
					this.color = 4;
					break;
			}
		} else if (objType.Equals ("block")) {
			type = OBJECTIVE_TYPE.BLOCK;
		} else if (objType.Equals ("obstacle")) {
			type = OBJECTIVE_TYPE.OBSTACLE;
			// Unnumbered names such as freeze, cage, stump and shroom are aliases for the first
			// stage, e.g. "cage" and "cage1" both give OBSTACLE_CAGE1. Unknown names leave
			// variable unchanged.
			switch (variable) {
				case "fire":
					this.variable = ITEM_TYPE.OBSTACLE_FIRE;
					break;
				case "guard":
					this.variable = ITEM_TYPE.OBSTACLE_GUARD;
					break;
				case "cloud":
					this.variable = ITEM_TYPE.OBSTACLE_CLOUD;
					break;
				case "boulder":
					this.variable = ITEM_TYPE.OBSTACLE_BOULDER;
					break;
				case "storm":
					this.variable = ITEM_TYPE.OBSTACLE_STORM;
					break;
				case "zap":
					this.variable = ITEM_TYPE.OBSTACLE_ZAP;
					break;
				case "poison":
					this.variable = ITEM_TYPE.OBSTACLE_POISON;
					break;
				case "void":
					this.variable = ITEM_TYPE.OBSTACLE_VOID;
					break;
				case "wildweed":
					this.variable = ITEM_TYPE.OBSTACLE_WILDWEED;
					break;
				case "blightinsect":
					this.variable = ITEM_TYPE.OBSTACLE_BLIGHT_INSECT;
					break;
				case "freeze":
					this.variable = ITEM_TYPE.OBSTACLE_FREEZE1;
					break;
				case "freeze1":
					this.variable = ITEM_TYPE.OBSTACLE_FREEZE1;
					break;
				case "freeze2":
					this.variable = ITEM_TYPE.OBSTACLE_FREEZE2;
					break;
				case "freeze3":
					this.variable = ITEM_TYPE.OBSTACLE_FREEZE3;
					break;
				case "freeze4":
					this.variable = ITEM_TYPE.OBSTACLE_FREEZE4;
					break;
				case "cage":
					this.variable = ITEM_TYPE.OBSTACLE_CAGE1;
					break;
				case "cage1":
					this.variable = ITEM_TYPE.OBSTACLE_CAGE1;
					break;
				case "cage2":
					this.variable = ITEM_TYPE.OBSTACLE_CAGE2;
					break;
				case "cage3":
					this.variable = ITEM_TYPE.OBSTACLE_CAGE3;
					break;
				case "seed":
					this.variable = ITEM_TYPE.OBSTACLE_SEED;
					break;
				case "stump":
					this.variable = ITEM_TYPE.OBSTACLE_STUMP1;
					break;
				case "stump1":
					this.variable = ITEM_TYPE.OBSTACLE_STUMP1;
					break;
				case "stump2":
					this.variable = ITEM_TYPE.OBSTACLE_STUMP2;
					break;
				case "stump3":
					this.variable = ITEM_TYPE.OBSTACLE_STUMP3;
					break;
				case "shroom":
					this.variable = ITEM_TYPE.OBSTACLE_MUSHROOM1;
					break;
				case "shroom1":
					this.variable = ITEM_TYPE.OBSTACLE_MUSHROOM1;
					break;
				case "shroom2":
					this.variable = ITEM_TYPE.OBSTACLE_MUSHROOM2;
					break;
				case "shroom3":
					this.variable = ITEM_TYPE.OBSTACLE_MUSHROOM3;
					break;
				case "shroom4":
					this.variable = ITEM_TYPE.OBSTACLE_MUSHROOM4;
					break;
				case "shroom5":
					this.variable = ITEM_TYPE.OBSTACLE_MUSHROOM5;
					break;
			}
		} else if (objType.Equals ("score")) {
			type = OBJECTIVE_TYPE.SCORE;
		} else if (objType.Equals ("damage")) {
			type = OBJECTIVE_TYPE.DAMAGE;
		} else if (objType.Equals ("powergem_sweep")) {
			type = OBJECTIVE_TYPE.POWERGEM_SWEEP;
		} else if (objType.Equals ("powergem_bomb")) {
			type = OBJECTIVE_TYPE.POWERGEM_BOMB;
		} else if (objType.Equals ("powergem_rainbow")) {
			type = OBJECTIVE_TYPE.POWERGEM_RAINBOW;
		}
	}

	// ------------------------------------------------------
	// public member variables
	// ------------------------------------------------------
	public int id;
	/// <summary>
	/// Lookup key used by Get, and by the objective entries that PvEData resolves through Get.
	/// </summary>
	public string name;
	public string title;
	public string desc;
	public string icon;
	/// <summary>
	/// The variable field is assigned only for GEM and OBSTACLE objectives, and color only for GEM.
	/// </summary>
	public OBJECTIVE_TYPE type;
	public ITEM_TYPE variable;
	public int color;

	// ------------------------------------------------------
	// private member variables
	// ------------------------------------------------------
	static List<ObjectiveData> _objectiveList = new List<ObjectiveData> ();

	/// <summary>
	/// Returns the localized title, fetching it again from LocalizationData whenever the cache is
	/// empty or currentLang differs from the current language. The title field is the lookup key
	/// passed to LocalizationData.Get.
	/// </summary>
	public string Title {
		get {
			if (string.IsNullOrEmpty (_localizedTitle) || currentLang != LocalizationData.language) {
				_localizedTitle = LocalizationData.Get (title);
			}
			return _localizedTitle;
		}
	}

	/// <summary>
	/// Same caching rule as Title, applied to the desc key.
	/// </summary>
	public string Desc {
		get {
			if (string.IsNullOrEmpty (_localizedDesc) || currentLang != LocalizationData.language) {
				_localizedDesc = LocalizationData.Get (desc);
			}
			return _localizedDesc;
		}
	}

	string _localizedTitle = string.Empty;
	string _localizedDesc = string.Empty;
	/// <summary>
	/// This class never assigns this field. While it differs from LocalizationData.language, every
	/// property read fetches the text again.
	/// </summary>
	public SystemLanguage currentLang = SystemLanguage.Unknown;
}
