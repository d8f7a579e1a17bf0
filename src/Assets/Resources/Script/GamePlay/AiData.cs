/*
 * Loads AI opponent profiles and a pool of display names from JSON text assets into static lists,
 * then serves lookups by id, by name or at random. Init and InitName must run before any getter,
 * because the getters only read the lists those two fill. GetRandomPvPAI narrows the pick of an
 * "ai_pvp_tier_N" profile using the current user's win and loss streaks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

public class AiData
{
	public static AiData Current = null;

	public int id;
	public string idName;
	public string name;
	public string title;
	public string desc;
	public int tier;
	public int elo_rating;
	public float match_min;
	public float match_max;
	public int skill_min;
	public int skill_max;
	public int block_min;
	public int block_max;

	public AiData()
	{
	}

	public static AiData Get(int nId)
	{
		return _aiList.Find(x => x.id == nId);
	}

	public static AiData Get(string name)
	{
		return _aiList.Find(x => x.name.Equals(name));
	}

	public static AiData GetRandom()
	{
		return _aiList[UnityEngine.Random.Range(0, _aiList.Count - 1)];
	}

    public static AiData GetRandomPvPAI()
    {
        int lostCount = AccountManager.CurrentUser.consecutiveLoss;
        int wonCount = AccountManager.CurrentUser.consecutiveWin;
        int NoPvPAIs = PvPData.Count - 1;

        int smallRank = wonCount >= 5 ? NoPvPAIs : wonCount;
        int highRank = NoPvPAIs - (lostCount >= 5 ? NoPvPAIs : lostCount);

        // Example with PvPData.Count 10: wonCount 2 and lostCount 3 give smallRank 2 and highRank
        // 6. The integer Random.Range leaves out its upper bound, so it draws 2..5, and the +1
        // gives tiers 3..6. A streak of 5 or more moves a bound to 9, and Range(9, 9) returns 9,
        // which gives tier 10.
        int aiRank = UnityEngine.Random.Range(smallRank, highRank) + 1;

        Debug.Log("AI RANGE = " + smallRank + " ~ " + highRank + "===========> SELECTED TIER NAME = ai_pvp_tier_" + aiRank);

        return _aiList.Find(x => x.name.Equals("ai_pvp_tier_" + aiRank));
    }

	public static List<AiData> GetAll()
	{
		return _aiList;
	}

	public static string GetRandomAIName()
	{
		return _aiNames[Random.Range(0, _aiNames.Count)];
	}

	public static void Init(TextAsset textAsset)
	{
		// Clearing first makes a repeated Init replace the list instead of adding to it.
		_aiList.Clear();
		LoadJson(textAsset);
	}

	public static void InitName(TextAsset textAsset)
	{
		_aiNames.Clear();
		LoadNameJson(textAsset);
	}

	private static void LoadJson(TextAsset textAsset)
	{
		JSONObject aisObj = new JSONObject(textAsset.text);
		foreach (JSONObject aiOjb in aisObj["ai"].list)
		{
			AiData ai = new AiData();
			ai.LoadFrom(aiOjb);
			_aiList.Add(ai);
		}

		// Current starts as the first loaded entry, so the "ai" array must hold at least one
		// element.
		Current = _aiList[0];
	}

	private static void LoadNameJson(TextAsset textAsset)
	{
		JSONObject aisObj = new JSONObject(textAsset.text);
		foreach (JSONObject aiOjb in aisObj["ai_name"].list)
		{
			_aiNames.Add(aiOjb["name"].str);
		}
	}

	private void LoadFrom(JSONObject obj)
	{
		id = (int)obj["id"].n;
		name = obj["name"].str;
		title = obj["title"].str;
		desc = obj["desc"].str;
		tier = (int)obj["tier"].n;
		elo_rating = (int)obj["elo_rating"].n;
		match_min = obj["match_min"].n;
		match_max = obj["match_max"].n;
		skill_min = (int)obj["skill_min"].n;
		skill_max = (int)obj["skill_max"].n;
		block_min = (int)obj["block_min"].n;
		block_max = (int)obj["block_max"].n;
	}

	private static List<AiData> _aiList = new List<AiData>();
	private static List<string> _aiNames = new List<string>();
}
