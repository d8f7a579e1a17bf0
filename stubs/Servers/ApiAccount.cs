// Stand-in for the API server's database: what it keeps per account (currencies, creatures and team, chest slots, hearts, quests, spins).
using System;
using System.Collections.Generic;

public class ApiCreature
{
	public int count;
	public int level = 1;
	public int team;	// team slot 1-3, 0 = not in the team
}

public class ApiChest
{
	public string name;
	public int tier;
	public DateTime? unlockTime;	// when its unlock timer started
}

public class ApiQuest
{
	public int id;
	public int mapId;
	public DateTime issued;
}

public class ApiAccount
{
	public const int MAX_HEARTS = 5;
	public const int HEART_SECONDS = 1500;	// one heart a 25 minutes, as the client counts
	public const int SPINS = 2;

	public long id;
	public string name;
	public DateTime created;
	public int gold, gems, xp, level = 1;
	public int hearts = MAX_HEARTS;
	public DateTime heartTime;
	public bool pveStarted;
	public int pveStage, pveRewardStage;
	public int wins, losses, medals, medalsTotal, tier, ftueChests, packageNo;
	public string tierName;
	public string pendingChest;	// won in a duel, placed by the next "add chest"
	public int pendingTier;
	public Dictionary<string, ApiCreature> creatures = new Dictionary<string, ApiCreature>();
	public ApiChest[] chests = new ApiChest[User.MAX_CHEST_SLOTS];
	public List<ApiQuest> quests = new List<ApiQuest>();
	public DateTime questTime;
	public int spins = SPINS;
	public DateTime spinTime;

	// Adds the hearts the time since the last charge gives; a full stock keeps its timer at now.
	public void ChargeHearts(DateTime now)
	{
		int n = (int)Math.Min(MAX_HEARTS, Math.Max(0, (now - heartTime).TotalSeconds / HEART_SECONDS));
		hearts = Math.Min(MAX_HEARTS, hearts + n);
		heartTime = hearts >= MAX_HEARTS ? now : heartTime.AddSeconds(n * HEART_SECONDS);
	}

	public void UseHeart(DateTime now)
	{
		ChargeHearts(now);
		hearts = Math.Max(0, hearts - 1);
	}

	public void GiveHeart(DateTime now)
	{
		ChargeHearts(now);
		hearts = Math.Min(MAX_HEARTS, hearts + 1);
		if (hearts == MAX_HEARTS)
		{
			heartTime = now;
		}
	}

	// Two spins, then a cooldown from the last one.
	public void RefreshSpins(DateTime now, int cooltime)
	{
		if (spins < SPINS && now >= spinTime.AddSeconds(cooltime))
		{
			spins = SPINS;
		}
	}
}

// Everything the server keeps, saved as one JSON file under its data folder.
public class ApiState
{
	public long nextId = 1001;
	public int nextMapId = 1;
	public Dictionary<string, long> logins = new Dictionary<string, long>();	// account SN or Facebook id -> account id
	public Dictionary<long, ApiAccount> accounts = new Dictionary<long, ApiAccount>();
	public HashSet<string> receipts = new HashSet<string>();
}
