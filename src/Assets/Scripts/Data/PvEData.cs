/*
 * Describes PvE stages and keeps two static stage lists: one from the "pve" array and one from the
 * "pve_abtest" array. Each call picks a list by the current user's IsBTester flag. Init and InitB
 * each clear and refill only their own list. LoadFrom resolves AI, objectives and creatures
 * through AiData, ObjectiveData and UserCreature, so those tables must already be loaded.
 * PvEObjective pairs an objective with a target count, and PvERewardCreature pairs a reward
 * creature with a quantity. The static Current and PVE_MAX_STAGE fields are shared state, and
 * PvEMapData overwrites PVE_MAX_STAGE.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class PvEObjective
{
	public ObjectiveData objective = null;
	public int count = 0;
}

public class PvERewardCreature
{
	public string creature;
	public int count;
}

public class PvEData
{

	// ------------------------------------------------------
	// public member methods
	// ------------------------------------------------------
	public PvEData()
	{
	}


	/// <summary>
	/// Get, GetStage and GetAll read whichever list matches IsBTester, so results change if that
	/// flag changes. The lookups return null when nothing matches.
	/// </summary>
	public static PvEData Get (string name)
	{
		if (AccountManager.CurrentUser.IsBTester) {
			return _pveListBs.Find (x => x.name == name);
		}
		return _pveLists.Find (x => x.name == name);
	}

	public static PvEData GetStage (int stageNo)
	{
		if (AccountManager.CurrentUser.IsBTester) {
			return _pveListBs.Find (x => x.stage_no == stageNo);
		}
		return _pveLists.Find (x => x.stage_no == stageNo);
	}

	/// <summary>
	/// Returns the stored list itself, so changes made by a caller affect later lookups.
	/// </summary>
	public static List<PvEData> GetAll ()
	{
		if (AccountManager.CurrentUser.IsBTester) {
			return _pveListBs;
		}
		return _pveLists;
	}

	public static void Init (TextAsset textAsset)
	{
		_pveLists.Clear ();
		LoadJson (textAsset);
	}

	/// <summary>
	/// Only the B list is cleared, so the regular list survives an InitB.
	/// </summary>
	public static void InitB (TextAsset textAsset)
	{
		_pveListBs.Clear ();
		LoadJsonB (textAsset);
	}

	static void LoadJson (TextAsset textAsset)
	{
		JSONObject j = new JSONObject (textAsset.text);
		List<JSONObject> list = j ["pve"].list;
		foreach (JSONObject obj in list) {
			PvEData pveData = new PvEData ();
			pveData.LoadFrom (obj);
			_pveLists.Add (pveData);
		}
	}

	static void LoadJsonB (TextAsset textAsset)
	{
		JSONObject j = new JSONObject (textAsset.text);
		List<JSONObject> list = j ["pve_abtest"].list;
		foreach (JSONObject obj in list) {
			PvEData pveData = new PvEData ();
			pveData.LoadFrom (obj);
			_pveListBs.Add (pveData);
		}
	}

	void LoadFrom (JSONObject obj)
	{
		id = (int)obj ["id"].n;
		name = obj ["name"].str;
		title = obj ["title"].str;
		desc = obj ["desc"].str;
		opp_name = obj ["opp_name"].str;
		xp_reward = (int)obj ["xp_reward"].n;
		gold_reward = (int)obj ["gold_reward"].n;

		// The reward and objective arrays are optional. A missing or non-array field leaves the
		// list empty.
		if (obj ["item_rewards"].IsArray) {
			foreach (JSONObject item in obj["item_rewards"].list) {
				string creature = item ["type"].str;
				int count = (int)item ["quantity"].n;
				PvERewardCreature reward = new PvERewardCreature () { creature = creature, count = count };
				item_rewards.Add (reward);
			}
		}

		aiData = AiData.Get (obj ["ai_type"].str);
		string limitType = obj ["limit_type"].str;
		// Any limit_type other than "turn" or "time" becomes NONE.
		limit_type = LIMIT_TYPE.NONE;
		if (limitType.Equals ("turn")) {
			limit_type = LIMIT_TYPE.TURN;
		} else if (limitType.Equals ("time")) {
			limit_type = LIMIT_TYPE.TIME;
		}
		limit_variable = (int)obj ["limit_variable"].n;
		board = obj ["board"].str;
		stage_no = (int)obj ["stage_no"].n;
		player_loadout = obj ["player_loadout"].b;

		// remove_gem is a comma-separated string, e.g. "a,b" yields two entries, each converted
		// with Configure.DataToItemType. An empty or absent value adds nothing.
		string strRemoveGem = obj ["remove_gem"].str;
		if (!string.IsNullOrEmpty (strRemoveGem)) {
			string[] arrStr = strRemoveGem.Split (new char[]{ ',' });
			for (int i = 0; i < arrStr.Length; i++) {
				removeGems.Add (Configure.DataToItemType (arrStr [i]));
			}
		}

		// Reads three slots per side: pcreature_1..3 with pc1_level..pc3_level, and ocreature_1..3
		// with oc1_level..oc3_level. A slot whose creature has no cData is dropped, so each list
		// holds zero to three entries.
		for (int i = 0; i < 3; i++) {
			string creatureName = obj [string.Format ("pcreature_{0}", i + 1)].str;
			int creatureLevel = (int)obj [string.Format ("pc{0}_level", i + 1)].n;
			UserCreature creature = new UserCreature (creatureName, 1, creatureLevel);
			if (creature.cData != null)
				localCreatures.Add (creature);

			creatureName = obj [string.Format ("ocreature_{0}", i + 1)].str;
			creatureLevel = (int)obj [string.Format ("oc{0}_level", i + 1)].n;
			UserCreature oppCreature = new UserCreature (creatureName, 1, creatureLevel);
			if (oppCreature.cData != null)
				oppCreatures.Add (oppCreature);
		}

		if (obj ["objective"].IsArray) {
			// In each entry, type names an ObjectiveData and variable is the target count. A name
			// that ObjectiveData.Get cannot find stores a null objective.
			foreach (JSONObject item in obj["objective"].list) {
				string objName = item ["type"].str;
				int objCount = (int)item ["variable"].n;
				ObjectiveData objData = ObjectiveData.Get (objName);
				PvEObjective pveObj = new PvEObjective () { objective = objData, count = objCount };
				objectives.Add (pveObj);
			}
		}
	}

	// ------------------------------------------------------
	// public member variables
	// ------------------------------------------------------
	public int id;
	public int clear;
	public string name;
	public string title;
	public string desc;
	public string opp_name;
	public int xp_reward;
	public int gold_reward;
	public List<PvERewardCreature> item_rewards = new List<PvERewardCreature> ();
	public List<ITEM_TYPE> removeGems = new List<ITEM_TYPE> ();
	public List<UserCreature> localCreatures = new List<UserCreature> ();
	public List<UserCreature> oppCreatures = new List<UserCreature> ();
	public List<PvEObjective> objectives = new List<PvEObjective> ();
	public LIMIT_TYPE limit_type;
	public int limit_variable;
	public string objective;
	public string board;
	public int stage_no;
	public bool player_loadout;
	public AiData aiData;

	string _localizedTitle = string.Empty;
	string _localizedDesc = string.Empty;
	string _localizedOppName = string.Empty;

	public SystemLanguage currentLang = SystemLanguage.Unknown;

	// ------------------------------------------------------
	// public static variables
	// ------------------------------------------------------

	public static PvEData Current = null;
	/// <summary>
	/// Default maximum stage. PvEMapData.LoadJson replaces it with ten times the number of map
	/// entries.
	/// </summary>
	public static int PVE_MAX_STAGE = 300;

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

	/// <summary>
	/// Unlike Title and Desc, this cache is refreshed only while it is empty, not on a language
	/// change.
	/// </summary>
	public string OppName {
		get {
			if (string.IsNullOrEmpty (_localizedOppName)) {
				_localizedOppName = LocalizationData.Get (opp_name);
			}
			return _localizedOppName;
		}
	}

	/// <summary>
	/// Decided by the first objective alone. Returns true when its type is the zero value of
	/// OBJECTIVE_TYPE.
	/// </summary>
	public bool IsBossPvE ()
	{
		if (objectives.Count == 0)
			return false;
		if (objectives [0].objective.type == default(OBJECTIVE_TYPE)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Like IsBossPvE, this checks only the first objective.
	/// </summary>
	public bool IsDamagePvE ()
	{
		if (objectives.Count == 0)
			return false;
		if (objectives [0].objective.type == OBJECTIVE_TYPE.DAMAGE) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Scans every objective and returns true as soon as one is BLOCK.
	/// </summary>
	public bool IsBlockPvE ()
	{
		if (objectives.Count == 0)
			return false;
		for (int i = 0; i < objectives.Count; i++) {
			if (objectives [i].objective.type == OBJECTIVE_TYPE.BLOCK) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when any objective is BLOCK or OBSTACLE, so every stage that passes IsBlockPvE also
	/// passes this check.
	/// </summary>
	public bool HasBlobMonster ()
	{
		if (objectives.Count == 0)
			return false;
		for (int i = 0; i < objectives.Count; i++) {
			if (objectives [i].objective.type == OBJECTIVE_TYPE.BLOCK || objectives [i].objective.type == OBJECTIVE_TYPE.OBSTACLE) {
				return true;
			}
		}
		return false;
	}

	// ------------------------------------------------------
	// private member variables
	// ------------------------------------------------------
	static List<PvEData> _pveLists = new List<PvEData> ();
	static List<PvEData> _pveListBs = new List<PvEData> ();
}
