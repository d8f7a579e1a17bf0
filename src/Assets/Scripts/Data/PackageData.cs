/*
 * Holds the list of purchasable item packages and decides which one, if any, is on offer now. Init
 * parses the "item_packages" array and restores the last issue date from SecurityPlayerPrefs.
 * Reload then picks the package at the user's BuyPackageNo index. It uses that package's duration
 * and cooltime, in hours, to open, keep or hide the offer in the shared Current field. Init must
 * run before Reload.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class PackageData
{

	// ------------------------------------------------------
	// public member methods
	// ------------------------------------------------------
	public PackageData()
	{
	}


	public static List<PackageData> GetAll ()
	{
		return _packageList;
	}

	public static void Init (TextAsset textAsset)
	{
		_packageList.Clear ();
		LoadJson (textAsset);
	}

	public static void Reload ()
	{
		// No offer is shown before PvE stage 15.
		if (AccountManager.CurrentUser.PvEStageNo < 15) {
			Current = null;
			return;
		}

		// BuyPackageNo indexes the list, so a value equal to Count means every package has been
		// bought. The index must stay between 0 and Count.
		if (AccountManager.CurrentUser.BuyPackageNo == _packageList.Count) {
			Current = null;
			return;
		}

		Current = _packageList [AccountManager.CurrentUser.BuyPackageNo];
		// Example with duration 24 and cooltime 48. Issued 80 hours ago, the 72-hour window has
		// passed, so a new offer starts now and is saved. Issued 30 hours ago, the offer ended at
		// 24 and the cooldown runs, so Current is null. Issued 10 hours ago, Current stays set.
		if (LastIssueDate.AddHours (Current.duration + Current.cooltime) < DateTime.UtcNow) {
			LastIssueDate = DateTime.UtcNow;
			SecurityPlayerPrefs.SetString ("SPROUTS_PACKAGE_ISSUE_DATE", LastIssueDate.ToString ());
		} else if (LastIssueDate.AddHours (Current.duration) < DateTime.UtcNow) {
			Current = null;
		}
	}

	static void LoadJson (TextAsset textAsset)
	{
		JSONObject j = new JSONObject (textAsset.text);
		List<JSONObject> list = j ["item_packages"].list;
		foreach (JSONObject obj in list) {
			PackageData packageData = new PackageData ();
			packageData.LoadFrom (obj);
			_packageList.Add (packageData);
		}

		{
			string strDate = SecurityPlayerPrefs.GetString ("SPROUTS_PACKAGE_ISSUE_DATE", string.Empty);
			if (!string.IsNullOrEmpty (strDate)) {
				LastIssueDate = DateTime.Parse (strDate);
			} else {
				// With no saved date the epoch is used, so the first Reload starts a fresh offer.
				LastIssueDate = DateTime.Parse ("1970-01-01");
			}
		}
	}

	void LoadFrom (JSONObject obj)
	{
		id = (int)obj ["id"].n;
		name = obj ["name"].str;
		title = obj ["title"].str;
		package = obj ["package"].str;
		chest = obj ["chest"].str;
		creature = obj ["creature"].str;
		creature_count = (int)obj ["creature_count"].n;
		gem_count = (int)obj ["gem_count"].n;
		gold_count = (int)obj ["gold_count"].n;
		duration = (int)obj ["duration"].n;
		cooltime = (int)obj ["cooltime"].n;
		price = obj ["price"].str;
		price_off_rate = obj ["price_off_rate"].str;
	}

	// ------------------------------------------------------
	// public member variables
	// ------------------------------------------------------
	public int id;
	public string name;
	public string title;
	public string package;
	public string chest;
	public string creature;
	public int creature_count;
	public int gem_count;
	public int gold_count;
	public int duration;
	public int cooltime;
	public string price;
	public string price_off_rate;

	// ------------------------------------------------------
	// public static variables
	// ------------------------------------------------------
	public static PackageData Current = null;
	public static DateTime LastIssueDate;

	// ------------------------------------------------------
	// private member variables
	// ------------------------------------------------------
	static List<PackageData> _packageList = new List<PackageData> ();

	string _localizedTitle = string.Empty;

	public SystemLanguage currentLang = SystemLanguage.Unknown;

	public string Title {
		get {
			if (string.IsNullOrEmpty (_localizedTitle) || currentLang != LocalizationData.language) {
				_localizedTitle = LocalizationData.Get (title);
			}
			return _localizedTitle;
		}
	}
}
