/*
 * Holds a trophy count and the UTC time a trophy quest becomes available, read from the server's
 * Unix seconds or from the JSON that ToJson writes.
 */
using System;
using System.Globalization;

public class TrophyQuestSlot
{
	public int trophies;
	public DateTime availableTime;

	public TrophyQuestSlot()
	{
	}

	public TrophyQuestSlot(DateTime time)
	{
		availableTime = time;
	}

	// startTime: the server's quest start time in Unix seconds.
	public void From(int nTrophies, long startTime)
	{
		trophies = nTrophies;
		availableTime = DateTimeOffset.FromUnixTimeSeconds(startTime).UtcDateTime;
	}

	public void From(JSONObject obj)
	{
		trophies = (int)obj["trophies"].n;
		// Reads back the "o" round-trip text that ToJson writes.
		availableTime = DateTime.Parse(obj["available_time"].str, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
	}

	public string ToJson()
	{
		JSONObject obj = new JSONObject();
		obj.AddField("trophies", trophies);
		obj.AddField("available_time", availableTime.ToString("o"));
		return obj.ToString();
	}
}
