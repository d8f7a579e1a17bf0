/*
 * Holds one translated string per supported language for each text key, read from the
 * "localizations" array of a JSON asset into a map keyed by KEY. The static language field picks
 * which translation Get returns. The other data classes call Get with their stored title,
 * description or message keys. Init clears the map before loading.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class LocalizationData
{
    /// <summary>
    /// Defaults to English; every later Get call reads it, and the cached text getters in the other
    /// data classes compare their currentLang against it.
    /// </summary>
    public static SystemLanguage language = SystemLanguage.English;

    public string key;
    public string english;
    public string portuguese;
    public string spanish;
    public string russian;
    public string german;
    public string french;
    public string italian;
    public string korean;
    public string japanese;
    public string chineseSimplified;
    public string chineseTraditional;

    public static string Get(string key)
    {
        // A key with no entry comes back unchanged, so a missing translation shows the raw key; a
        // null key makes ContainsKey throw ArgumentNullException.
        if (_localizations.ContainsKey(key))
        {
            LocalizationData data = _localizations[key];
            switch (language)
            {
                case SystemLanguage.Portuguese: return data.portuguese;
                case SystemLanguage.Spanish: return data.spanish;
                case SystemLanguage.Russian: return data.russian;
                case SystemLanguage.Italian: return data.italian;
                case SystemLanguage.Korean: return data.korean;
                case SystemLanguage.Japanese: return data.japanese;
                case SystemLanguage.French: return data.french;
                case SystemLanguage.German: return data.german;
                case SystemLanguage.ChineseSimplified: return data.chineseSimplified;
                case SystemLanguage.ChineseTraditional: return data.chineseTraditional;
            }
            // English, and any language without its own field, gets the English text.
            return data.english;
        }
        return key;
    }
    public static void Init(TextAsset textAsset)
    {
        _localizations.Clear();
        LoadJson(textAsset);
    }

    public static string GetLanguageName(SystemLanguage selectedLang)
    {
        // Each name is written in its own language; any other value, English included, gives
        // English.
        switch (selectedLang)
        {
            case SystemLanguage.Portuguese: return "Português";
            case SystemLanguage.Spanish: return "Español";
            case SystemLanguage.Russian: return "Русский";
            case SystemLanguage.Italian: return "Italiano";
            case SystemLanguage.Korean: return "한국어";
            case SystemLanguage.Japanese: return "日本語";
            case SystemLanguage.French: return "Français";
            case SystemLanguage.German: return "Deutsche";
            case SystemLanguage.ChineseSimplified: return "简体中文";
            case SystemLanguage.ChineseTraditional: return "繁體中文";
        }

        return "English";
    }

    static void LoadJson(TextAsset textAsset)
    {
        var json = new JSONObject(textAsset.text);
        foreach (JSONObject item in json["localizations"].list)
        {
            LocalizationData data = new LocalizationData();
            data.LoadFrom(item);
            // Dictionary.Add throws ArgumentException on a repeated KEY.
            _localizations.Add(data.key, data);
        }
        // Last() throws InvalidOperationException if the array was empty.
        Debug.LogFormat("Total Localized Text Count = {0}, LAST KET = {1}", _localizations.Count, _localizations.Last().Key);
    }

    void LoadFrom(JSONObject obj)
    {
        this.key = obj["KEY"].str;
        // The order of the replacements matters. A backslash followed by n becomes a line break
        // and a backslash followed by r is dropped, and only then is every remaining backslash
        // removed. Removing backslashes first would leave a bare n. For example, text stored as
        // Line, backslash, n, Two turns into two lines.
        this.english = obj["English"].str.Replace("\\n", Environment.NewLine).Replace("\\r", string.Empty).Replace("\\", string.Empty);
        this.portuguese = obj["Portuguese"].str.Replace("\\n", Environment.NewLine).Replace("\\r", string.Empty).Replace("\\", string.Empty);
        this.spanish = obj["Spanish"].str.Replace("\\n", Environment.NewLine).Replace("\\r", string.Empty).Replace("\\", string.Empty);
        this.russian = obj["Russian"].str.Replace("\\n", Environment.NewLine).Replace("\\r", string.Empty).Replace("\\", string.Empty);
        this.german = obj["German"].str.Replace("\\n", Environment.NewLine).Replace("\\r", string.Empty).Replace("\\", string.Empty);
        this.french = obj["French"].str.Replace("\\n", Environment.NewLine).Replace("\\r", string.Empty).Replace("\\", string.Empty);
        this.italian = obj["Italian"].str.Replace("\\n", Environment.NewLine).Replace("\\r", string.Empty).Replace("\\", string.Empty);
        this.korean = obj["Korean"].str.Replace("\\n", Environment.NewLine).Replace("\\r", string.Empty).Replace("\\", string.Empty);
        this.japanese = obj["Japanese"].str.Replace("\\n", Environment.NewLine).Replace("\\r", string.Empty).Replace("\\", string.Empty);
        this.chineseSimplified = obj["ChineseSimplified"].str.Replace("\\n", Environment.NewLine).Replace("\\r", string.Empty).Replace("\\", string.Empty);
        this.chineseTraditional = obj["ChineseTraditional"].str.Replace("\\n", Environment.NewLine).Replace("\\r", string.Empty).Replace("\\", string.Empty);
    }

    static Dictionary<string, LocalizationData> _localizations = new Dictionary<string, LocalizationData>();
}
