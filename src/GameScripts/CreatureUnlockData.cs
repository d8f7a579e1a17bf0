/*
 * Reads which creature unlocks at which stage from the "creature_unlock" array of a JSON asset and
 * answers unlock queries. Each entry goes into an ordered list and into a map from creature name
 * to its required stage; Init clears both before loading. GetAvailableCreatures combines this with
 * CreatureData's name pool to offer three creatures whose stage has been reached.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class CreatureUnlockData
{
    public int id;
    public string title;
    public string desc;
    public int stage_no;
    public string creature;
    private string _localizedTitle = string.Empty;
    private string _localizedDesc = string.Empty;
    public SystemLanguage currentLang = SystemLanguage.Unknown;

    public static CreatureUnlockData Get(int index)
    {
        return _unlockTierList.Find(x => x.id == index);
    }
    public static CreatureUnlockData GetByStageNo(int stage)
    {
        return _unlockTierList.Find(x => x.stage_no == stage);
    }
    public static int UnlockStageCount()
    {
        return _unlockTierList.Count;
    }
    /// <summary>
    /// Creatures with no unlock entry report stage 0.
    /// </summary>
    public static int GetReqStageNo(string creatureName)
    {
        if(_unlockCreatures.ContainsKey(creatureName))
        {
            return _unlockCreatures[creatureName];
        }

        return 0;
    }
    public static List<string> GetAvailableCreatures(int currentStage)
    {
        List<string> list = new List<string>(CreatureData.GetAllNames());
        // Walks from the end and stops at the first entry already reached, which assumes the list
        // is sorted by ascending stage_no. With stages 1, 5 and 9 and currentStage 5, only the
        // stage-9 creature is removed.
        for(int i=_unlockTierList.Count-1;i>=0;i--)
        {
            if (_unlockTierList[i].stage_no > currentStage)
                list.Remove(_unlockTierList[i].creature);
            else
                break;
        }

        Util.Shuffle(list);
        // At least three names must remain, or GetRange throws ArgumentException.
        return list.GetRange(0, 3);
    }

    public static void Init(TextAsset textAsset)
    {
        _unlockTierList.Clear();
        _unlockCreatures.Clear();
        LoadJson(textAsset);
    }
    static void LoadJson(TextAsset textAsset)
    {
        var json = new JSONObject(textAsset.text);
        foreach (JSONObject item in json["creature_unlock"].list)
        {
            CreatureUnlockData data = new CreatureUnlockData();
            data.LoadFrom(item);
            _unlockTierList.Add(data);
            // Dictionary.Add throws on a creature name listed twice, so each creature may have
            // only one unlock entry.
            _unlockCreatures.Add(data.creature, data.stage_no);
        }
    }
    void LoadFrom(JSONObject obj)
    {
        this.id = (int)obj["id"].n;
        this.title = obj["unlock_title"].str;
        this.desc = obj["unlock_desc"].str;
        this.stage_no = (int)obj["unlock_stage_no"].n;
        this.creature = obj["creature"].str;
    }

    public string Title
    {
        get
        {
            if (string.IsNullOrEmpty(_localizedTitle) || this.currentLang != LocalizationData.language)
            {
                _localizedTitle = LocalizationData.Get(title);
            }
            return _localizedTitle;
        }
    }

    public string Desc
    {
        get
        {
            if (string.IsNullOrEmpty(_localizedDesc) || this.currentLang != LocalizationData.language)
            {
                _localizedDesc = LocalizationData.Get(desc);
            }
            return _localizedDesc;
        }
    }

    public bool IsUnLocked(int currentStage)
    {
        // A current stage equal to stage_no already counts as unlocked.
        if (this.stage_no <= currentStage)
            return true;

        return false;
    }

    static List<CreatureUnlockData> _unlockTierList = new List<CreatureUnlockData>();
    static Dictionary<string, int> _unlockCreatures= new Dictionary<string, int>();
}
