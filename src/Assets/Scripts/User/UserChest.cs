/*
 * Holds a player's chest, its tier bonus and its unlock timer. Each From goes through Set, which
 * stores the fields and then calls ReloadData, so cData and available follow each load.
 */
using System;
using System.Globalization;

public class UserChest
{
	public string name;
	public int tierBonus;
	public bool unlocking;
	public bool available;
	public DateTime unlockedTime;
	public ChestData cData;

	public UserChest()
	{
	}

	public UserChest(string chestName, int nTierBonus = 0)
	{
		From(chestName, nTierBonus, 0L);
	}

	// openRequestDate: the server's unlock request time in Unix seconds, 0 while locked.
	public void From(string chestName, int nTierBonus, long openRequestDate)
	{
		// An openRequestDate of 0 or less means still locked, with the Unix epoch as its time.
		Set(chestName, nTierBonus, openRequestDate > 0, DateTimeOffset.FromUnixTimeSeconds(openRequestDate).UtcDateTime);
	}

	public void From(string chestName, int nTierBonus, DateTime openRequestDate)
	{
		Set(chestName, nTierBonus, true, openRequestDate);
	}

	public void From(JSONObject obj)
	{
		Set(obj["name"].str, (int)obj["tier_bonus"].n, (int)obj["unlocking"].n == 1,
			DateTime.Parse(obj["unlocked_time"].str, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
	}

	void Set(string chestName, int nTierBonus, bool bUnlocking, DateTime openRequestDate)
	{
		name = chestName;
		tierBonus = nTierBonus;
		unlocking = bUnlocking;
		unlockedTime = openRequestDate;
		ReloadData();
	}

	public string ToJson()
	{
		JSONObject obj = new JSONObject();
		obj.AddField("name", name);
		obj.AddField("tier_bonus", tierBonus);
		obj.AddField("unlocking", unlocking ? 1 : 0);
		obj.AddField("unlocked_time", unlockedTime.ToString("o"));
		return obj.ToString();
	}

	public void ReloadData()
	{
		cData = ChestData.Get(name, tierBonus);
		// Available once cooltime seconds have passed since the unlock began: unlocked at 10:00
		// with a cooltime of 3600, it turns true at 11:00, but only when ReloadData runs again.
		available = unlocking && unlockedTime.AddSeconds(cData.cooltime) <= DateTime.UtcNow;
	}

	public void UnLock()
	{
		unlocking = true;
		available = false;
		unlockedTime = DateTime.UtcNow;
	}

	public void UnlockEnd()
	{
		// Sets available without checking the unlock time.
		available = true;
	}

	public UserChest Copy()
	{
		// A shallow copy: the copy shares the same cData object.
		return (UserChest)MemberwiseClone();
	}
}
