/*
 * Loads power-up definitions from the "powerup items" array of a JSON asset into two static
 * dictionaries, one keyed by name and one keyed by the integer type. Init clears both before
 * LoadJson fills them through LoadFrom. Get and GetByType return null for missing keys instead of
 * throwing. The localized properties fetch and cache text for the title, desc, stat and prompt
 * keys.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class PowerUpData
{
	public const string RES_LOCKED_ICON = "Prefabs/Powerups/icon_locked";

	// ------------------------------------------------------
	// public member methods
	// ------------------------------------------------------
	public PowerUpData()
	{
	}


	public static PowerUpData Get (string name)
	{
		// The ContainsKey check turns a missing name into null rather than a KeyNotFoundException.
		if (!_powerupDics.ContainsKey (name)) {
			return null;
		}
		return _powerupDics [name];
	}

	public static PowerUpData GetByType (int nType)
	{
		if (!_powerupTypeDics.ContainsKey (nType)) {
			return null;
		}
		return _powerupTypeDics [nType];
	}

	public static void Init (TextAsset textAsset)
	{
		_powerupDics.Clear ();
		_powerupTypeDics.Clear ();
		LoadJson (textAsset);
	}

	static void LoadJson (TextAsset textAsset)
	{
		JSONObject j = new JSONObject (textAsset.text);
		List<JSONObject> list = j ["powerup items"].list;
		foreach (JSONObject obj in list) {
			PowerUpData powerupData = new PowerUpData ();
			powerupData.LoadFrom (obj);
			// Dictionary.Add throws on a repeated key, so power-up names in the file must be
			// unique.
			_powerupDics.Add (powerupData.name, powerupData);
			// Several power-ups may share a type. Only the first one in file order is reachable
			// through GetByType.
			if (!_powerupTypeDics.ContainsKey (powerupData.type))
				_powerupTypeDics.Add (powerupData.type, powerupData);
		}
	}

	void LoadFrom (JSONObject obj)
	{
		id = (int)obj ["id"].n;
		name = obj ["name"].str;
		title = obj ["title"].str;
		desc = obj ["desc"].str;
		// The JSON key read here is stat_descr.
		stat_desc = obj ["stat_descr"].str;
		type = (int)obj ["type"].n;
		charge = (int)obj ["charge"].n;
		uses = (int)obj ["uses"].n;
		unlock_level = (int)obj ["unlock_level"].n;
		// The variable field is optional in the JSON and defaults to 0 when the key is absent.
		if (obj.keys.Contains ("variable"))
			variable = (int)obj ["variable"].n;
		else
			variable = 0;
		prompt = obj ["prompt"].str;
		icon = obj ["icon"].str;
		iconSymbol = obj ["icon_symbol"].str;
		iconBg = obj ["icon_bg"].str;
	}

	// ------------------------------------------------------
	// public member variables
	// ------------------------------------------------------
	public int id;
	public string name;
	public string title;
	public string desc;
	public string stat_desc;
	public int type;
	public int charge;
	public int uses;
	public int unlock_level;
	public int variable;
	public string prompt;
	public string icon;
	public string iconSymbol;
	public string iconBg;

	// ------------------------------------------------------
	// private member variables
	// ------------------------------------------------------
	static Dictionary<string, PowerUpData> _powerupDics = new Dictionary<string, PowerUpData> ();
	static Dictionary<int, PowerUpData> _powerupTypeDics = new Dictionary<int, PowerUpData> ();

	string _localizedTitle = string.Empty;
	string _localizedDesc = string.Empty;
	string _localizedStatDesc = string.Empty;
	string _localizedPrompt = string.Empty;

	/// <summary>
	/// Never set in this class. While it differs from LocalizationData.language, each property read
	/// fetches the text again.
	/// </summary>
	public SystemLanguage currentLang = SystemLanguage.Unknown;

	/// <summary>
	/// Refetches from LocalizationData when the cache is empty or the language differs. The same
	/// rule applies to Desc, StatDesc and Prompt.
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

	public string Prompt {
		get {
			if (string.IsNullOrEmpty (_localizedPrompt) || currentLang != LocalizationData.language) {
				_localizedPrompt = LocalizationData.Get (prompt);
			}
			return _localizedPrompt;
		}
	}

}
