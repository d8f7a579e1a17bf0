/*
 * Converts a list of PvP results to and from a JSON array, writing times in round-trip "o" format
 * so that From reads back what ToJson writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class PvPResults
{
	public List<PvPResult> List = new List<PvPResult>();

	public void From(JSONObject obj)
	{
		List = new List<PvPResult>();
		// A value that is not an array leaves the list empty.
		if (!obj.IsArray)
			return;

		foreach (JSONObject item in obj.list)
		{
			PvPResult result;
			result.win = (int)item["win"].n == 1;
			result.getExp = (int)item["exp"].n;
			result.getDiamond = (int)item["diamond"].n;
			result.getStar = (int)item["star"].n;
			result.getMedal = (int)item["medal"].n;
			// RoundtripKind keeps the time's kind, so a UTC time written with "o" comes back as
			// UTC; a missing or malformed time makes DateTime.Parse throw.
			result.logTime = DateTime.Parse(item["time"].str, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			List.Add(result);
		}
	}

	public string ToJson()
	{
		JSONObject array = new JSONObject(JSONObject.Type.ARRAY);
		foreach (PvPResult result in List)
		{
			JSONObject item = new JSONObject();
			item.AddField("win", result.win ? 1 : 0);
			item.AddField("exp", result.getExp);
			item.AddField("diamond", result.getDiamond);
			item.AddField("star", result.getStar);
			item.AddField("medal", result.getMedal);
			item.AddField("time", result.logTime.ToString("o"));
			array.Add(item);
		}
		return array.ToString();
	}
}
