/*
 * Loads greeting messages from the "greetings" array of a JSON asset and groups them by
 * stage_condition, so one can be drawn at random for a stage. Init clears the groups before
 * LoadJson refills them. Message turns the stored key into text for the current language.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class GreetingData
{
    public int id;
    public int stage_condition;
    public string message;
    private string _localizedMsg = string.Empty;
    public SystemLanguage currentLang = SystemLanguage.Unknown;

    public static GreetingData Get (int stage)
    {
        // Returns null when no greeting is listed for this stage, so callers must check.
        if (_greetingMap.ContainsKey(stage))
        {
            return _greetingMap[stage][UnityRandom.Range(0, _greetingMap[stage].Count)];
        }

        return null;
    }
    public static GreetingData GetRandom()
    {
        // Only greetings with stage_condition 0 are drawn here; null if the data has none.
        if (_greetingMap.ContainsKey(0))
        {
            return _greetingMap[0][UnityRandom.Range(0, _greetingMap[0].Count)];
        }

        return null;
    }
    public static void Init(TextAsset textAsset)
    {
        _greetingList.Clear();
        _greetingMap.Clear();
        LoadJson(textAsset);
    }
    static void LoadJson(TextAsset textAsset)
    {
        var json = new JSONObject(textAsset.text);
        foreach (JSONObject item in json["greetings"].list)
        {
            GreetingData data = new GreetingData();
            data.LoadFrom(item);
            _greetingList.Add(data);
            // Greetings sharing a stage_condition collect in one list, in file order; the first of
            // them creates the list.
            if (_greetingMap.ContainsKey(data.stage_condition))
            {
                _greetingMap[data.stage_condition].Add(data);
            }
            else
            {
                List<GreetingData> list = new List<GreetingData>();
                list.Add(data);
                _greetingMap.Add(data.stage_condition, list);
            }

        }
    }

    void LoadFrom(JSONObject obj)
    {
        this.id = (int)obj["id"].n;
        this.stage_condition = (int)obj["stage_condition"].n;
        this.message = obj["message"].str;
    }

    public string Message
    {
        get
        {
            if (string.IsNullOrEmpty(_localizedMsg) || this.currentLang != LocalizationData.language)
            {
                _localizedMsg = LocalizationData.Get(message);
            }
            return _localizedMsg;
        }
    }

    static Dictionary<int, List<GreetingData>> _greetingMap = new Dictionary<int, List<GreetingData>>();
    static List<GreetingData> _greetingList = new List<GreetingData>();
}
