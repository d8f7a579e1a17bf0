/*
 * Maps total experience to a level, and to progress within that level, using per-level costs read
 * from the "xp" array of a JSON asset. LoadJson keeps the step costs in _ExpList and their running
 * totals in _DemandExpList. The totals start with 0, so that list holds one more entry. Levels
 * past the table are priced at the largest single step.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class ExpData
{
    public int id;
    public int xp;
    /// <summary>
    /// GetProgress sets both of these as side effects, so read them right after calling it.
    /// </summary>
    public static int LastTotalCurrent = 0;
    public static int LastCurrent = 0;

    public static float GetProgress(int level, int exp)
    {
        int demandAmount;
        if (level - 1 < _DemandExpList.Count)
        {
            demandAmount = _DemandExpList[level - 1];
        }
        else
        {
            // Past the table each extra level adds the largest step. With steps 100 and 150
            // (totals 0, 100, 250), level 4 starts at 250 + 150 * 1 = 400.
            demandAmount = _DemandExpList[_DemandExpList.Count - 1] + ExpData.LastBlipCount * (level - _DemandExpList.Count);
        }

        LastCurrent = exp - demandAmount;

        if (level <= _ExpList.Count)
        {
            LastTotalCurrent = _ExpList[level - 1].xp;
        }
        else
        {
            LastTotalCurrent = LastBlipCount;
        }

        // Level 2 with 120 experience gives (120 - 100) / 150, about 0.13.
        return LastCurrent * 1.0f / LastTotalCurrent;
    }

    public static int GetLevel(int exp)
    {
        for (int i = 0; i < _DemandExpList.Count; i++)
        {
            // With totals 0, 100 and 250, an amount of 120 stops at index 2 and returns
            // _ExpList[1].id; 250 or more falls through to the last id.
            if (_DemandExpList[i] > exp)
            {
                return _ExpList[i - 1].id;
            }
        }
        return _ExpList[_ExpList.Count - 1].id;
    }

    public static void Init(TextAsset textAsset)
    {
        _ExpList.Clear();
        _DemandExpList.Clear();
        LoadJson(textAsset);
    }
    static void LoadJson(TextAsset textAsset)
    {
        var json = new JSONObject(textAsset.text);
        int cumulative = 0;
        _DemandExpList.Add(cumulative);
        foreach (JSONObject item in json["xp"].list)
        {
            ExpData data = new ExpData();
            data.LoadFrom(item);
            cumulative += data.xp;
            _ExpList.Add(data);
            _DemandExpList.Add(cumulative);
#region WORKAROUND
            // current progress isn't right when we scale the progress bar to match current level
            // progress should be scaled with same factor for each level
            // therefore LastBlipCount(max value of _ExpList[].exp) is introduced
            if (LastBlipCount < data.xp)
                LastBlipCount = data.xp;
#endregion
        }
    }

    void LoadFrom(JSONObject obj)
    {
        this.id = (int)obj["id"].n;
        this.xp = (int)obj["xp"].n;
    }

    static List<ExpData> _ExpList = new List<ExpData>();
    static List<int> _DemandExpList = new List<int>();
    // last blip count - max exp count between 2 levels
    static int LastBlipCount = 0;
}
