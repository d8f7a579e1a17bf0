// Stand-in for the game's API server (protocolx.php) and its S3 files: accounts and their changes over HTTP on loopback, by the game's data tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;
using UnityEngine;

public class ApiServer
{
	public const int START_GOLD = 200;
	public const int START_GEMS = 20;
	public const int GOLD_PER_GEM = 20;	// CurrencyPopup's rate
	public const int SPIN_COOLTIME = 600;
	public const int DAILY_QUESTS = 3;
	public const int QUEST_HOURS = 4;
	public const string LEVEL_UP_CHEST = "item_gacha_medium";	// the chest LevelUpPopup shows

	static readonly string[] GACHA = { "reward_type", "creature_name", "cnt" };
	static readonly string[] UPGRADE = { "type", "name", "value" };
	static readonly string[] SPIN = { "rtype", "rname", "rvalue" };
	static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

	readonly HttpListener _http = new HttpListener();
	// SPROUTS_API_SEED: the same draws (daily quests, prizes) on each start, as a test needs them
	readonly System.Random _random = int.TryParse(Environment.GetEnvironmentVariable("SPROUTS_API_SEED"), out int seed) ? new System.Random(seed) : new System.Random();
	ApiState _state = new ApiState();
	string _file, _version;
	int _pvpPort;
	List<string> _creatures;
	ILookup<int, string> _rarities;
	List<JSONObject> _wheel, _quests, _pve;

	public int Port { get; private set; }

	class ApiError : Exception
	{
		public readonly int errno;
		public ApiError(int e) { errno = e; }
	}

	/// Serves http://127.0.0.1:port/ (0: a free port, see Port) after Player.Setup set the Resources folder; servers.json names
	/// pvpPort, version.json gives version; the accounts are kept in dataFolder/api-server.json (null: in memory only).
	public static ApiServer Start(int port, int pvpPort, string version, string dataFolder)
	{
		ApiServer server = new ApiServer { _pvpPort = pvpPort, _version = version };
		server.LoadTables();
		if (dataFolder != null)
		{
			Directory.CreateDirectory(dataFolder);
			server._file = Path.Combine(dataFolder, "api-server.json");
			if (File.Exists(server._file))
			{
				server._state = JsonSerializer.Deserialize<ApiState>(File.ReadAllText(server._file), Options);
			}
		}
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		server.Port = port;
		server._http.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
		server._http.Start();
		new Thread(server.Serve) { IsBackground = true, Name = "ApiServer" }.Start();
		return server;
	}

	public void Stop()
	{
		_http.Close();
	}

	void LoadTables()
	{
		CreatureData.Init(Table("creatures"));
		ChestData.Init(Table("chests"));
		UpgradeData.Init(Table("upgrades"));
		ShopData.Init(Table("item_shop"));
		PvPData.Init(Table("pvp"));
		ExpData.Init(Table("xp"));
		QuestData.Init(Table("quests"));
		PackageData.Init(Table("item_packages"));
		_creatures = new List<string>(CreatureData.GetAllNames());
		_rarities = _creatures.ToLookup(n => CreatureData.Get(n).rarity);
		// rows the game's loaders keep private (wheel chances, the daily quest ids) or build with the whole play data (PvE stages)
		_wheel = new JSONObject(Table("wheel").text)["wheel"].list;
		_quests = new JSONObject(Table("quests").text)["quests"].list.FindAll(q => q["type"].str == "daily");
		_pve = new JSONObject(Table("pve").text)["pve"].list;
	}

	static TextAsset Table(string name)
	{
		return Resources.Load<TextAsset>("Data/" + name);
	}

	void Serve()
	{
		while (_http.IsListening)
		{
			HttpListenerContext c;
			try
			{
				c = _http.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			try
			{
				Reply(c);
			}
			catch (Exception e)
			{
				Debug.LogError("ApiServer: " + e.Message);
			}
		}
	}

	void Reply(HttpListenerContext c)
	{
		string path = c.Request.Url.AbsolutePath, body = string.Empty;
		if (path.EndsWith("/servers.json"))
		{
			body = Json(D("servers", PvPData.GetAll().Select(p => D("url", "127.0.0.1", "port", _pvpPort, "pvp_id", p.id)).ToList()));
		}
		else if (path.EndsWith("/version.json"))
		{
			body = Json(D("version", _version));
		}
		else if (c.Request.HttpMethod == "POST")
		{
			body = Answer(HttpUtility.ParseQueryString(new StreamReader(c.Request.InputStream).ReadToEnd())["enc"]);
		}
		else
		{
			c.Response.StatusCode = 404;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(body);
		c.Response.ContentType = "application/json";
		// no kept-alive connection: the listener drops one idle for 15 s, while the client may still send on it
		c.Response.KeepAlive = false;
		c.Response.OutputStream.Write(bytes, 0, bytes.Length);
		c.Response.Close();
	}

	// One request `{"cmd":N,"info":[...]}` -> `{"cmd":N,"errno":E,"info":...}`; the state is saved after each change.
	string Answer(string enc)
	{
		int cmd = 0, errno = ReturnCode.OK;
		object info = null;
		try
		{
			JSONObject request = new JSONObject(enc);
			cmd = (int)request["cmd"].n;
			info = Run((ApiProtocol)cmd, request["info"].list, DateTime.UtcNow);
			if (_file != null)
			{
				File.WriteAllText(_file, JsonSerializer.Serialize(_state, Options));
			}
		}
		catch (ApiError e)
		{
			errno = e.errno;
		}
		catch (Exception e)
		{
			Debug.LogError("ApiServer: " + enc + ": " + e);
			errno = ReturnCode.ERR_DB;
		}
		return Json(D("cmd", cmd, "errno", errno, "info", info ?? D()));
	}

	object Run(ApiProtocol cmd, List<JSONObject> a, DateTime now)
	{
		if (cmd == ApiProtocol.ACCOUNT_GET_LOGIN_NPSN)
		{
			return Login(Decode(a[0].str), (int)a[3].n, now);
		}
		if (cmd == ApiProtocol.HEALTH_CHECK || cmd == ApiProtocol.SHOP_INIT_IAP)
		{
			return D();
		}
		ApiAccount u;
		Check(_state.accounts.TryGetValue((long)a[0].n, out u), ReturnCode.ERR_USER_NOT_FOUND);
		switch (cmd)
		{
			case ApiProtocol.ACCOUNT_CONNECT_FACEBOOK:
				// the Facebook id logs in to this account from now on, unless it already has one
				string fbId = Decode(a[2].str);
				if (!_state.logins.ContainsKey(fbId))
				{
					_state.logins[fbId] = u.id;
				}
				return D();

			case ApiProtocol.USER_CHANGE_NAME:
				u.name = Decode(a[1].str);
				return D("user_name", u.name);

			case ApiProtocol.USER_UPGRADE_CREATURE:
				return Upgrade(u, (int)a[1].n);

			case ApiProtocol.USER_SWAP_CREATURE:
			{
				// `from` leaves its team slot to `to`; two team members change places
				ApiCreature from = Creature(u, (int)a[1].n), to = Creature(u, (int)a[2].n);
				Check(from.team > 0 && Owned(to), ReturnCode.ERR_USER_CREATURE_NOT_FOUND);
				int slot = from.team;
				from.team = to.team;
				to.team = slot;
				return D();
			}

			case ApiProtocol.USER_EQUIP_CREATURE:
			{
				ApiCreature c = Creature(u, (int)a[1].n);
				Check(Owned(c) && c.team == 0, ReturnCode.ERR_USER_CREATURE_NOT_FOUND);
				c.team = Enumerable.Range(1, 3).FirstOrDefault(i => u.creatures.Values.All(x => x.team != i));
				Check(c.team > 0, ReturnCode.ERR_USER_EQUIP_SLOT_FULL);
				return D();
			}

			case ApiProtocol.USER_UNLOCK_ALL_CREATURE:
				foreach (ApiCreature locked in u.creatures.Values.Where(x => !Owned(x)))
				{
					locked.count = 1;
				}
				return _creatures.Select(n => D("creature_level_id", CreatureData.Get(n, u.creatures[n].level).id, "name", n, "creature_cnt", u.creatures[n].count,
					"level", u.creatures[n].level, "active_idx", u.creatures[n].team, "pvp_win_cnt", u.wins)).ToList();

			case ApiProtocol.USER_GACHA_OPEN_PVE:
			{
				// the star chest: one star a cleared stage, star_cost stars a chest
				ChestData star = Enumerable.Range(1, 100).Select(i => ChestData.Get(i)).First(c => c != null && c.starcost > 0);
				int stage = (int)a[1].n;
				Check(stage == u.pveRewardStage + star.starcost && stage <= u.pveStage, ReturnCode.ERR_USER_PVE_NOT_CLEARED);
				u.pveRewardStage = stage;
				return Open(u, star, GACHA, string.Empty);
			}

			case ApiProtocol.USER_GACHA_OPEN_IN_SLOT:
			{
				// free once its timer ran out, else a gem a 10 minutes left (ChestInfoPopup's price)
				int slot = (int)a[1].n;
				ApiChest chest = Slot(u, slot);
				ChestData data = Chest(chest.name, chest.tier);
				double left = chest.unlockTime == null ? data.cooltime : (chest.unlockTime.Value.AddSeconds(data.cooltime) - now).TotalSeconds;
				int cost = left > 0 ? (int)Math.Ceiling(left / 600) : 0;
				Check(u.gems >= cost, ReturnCode.ERR_USER_NOT_ENOUGH_DIAMOND);
				u.gems -= cost;
				u.chests[slot] = null;
				List<Dictionary<string, object>> rows = Open(u, data, GACHA, string.Empty);
				rows.Add(Row(GACHA, "COST", "DIAMOND", cost));
				return rows;
			}

			case ApiProtocol.USER_GACHA_OPEN_SHOP:
			{
				ShopData item = ForSale(Decode(a[1].str));
				ChestData data = Chest(item.name, u.tier);
				Check(item.type == "chest" && data != null, ReturnCode.ERR_INVALID_CHEST_ID);
				Check(u.gems >= item.sale_price, ReturnCode.ERR_SHOP_NOT_ENOUGH_CURRENCY);
				u.gems -= item.sale_price;
				List<Dictionary<string, object>> rows = Open(u, data, GACHA, string.Empty);
				rows.Add(Row(GACHA, "COST", "DIAMOND", item.sale_price));
				return rows;
			}

			case ApiProtocol.USER_ADD_PVP_CHEST:
			case ApiProtocol.USER_ADD_CHEST_WITH_FTUE:
			{
				// the chest the last duel won goes to the first free slot
				int slot = Array.IndexOf(u.chests, null);
				Check(u.pendingChest != null, ReturnCode.ERR_USER_CHEST_NOT_FOUND);
				Check(slot >= 0, ReturnCode.ERR_USER_CHEST_SLOT_FULL);
				u.chests[slot] = new ApiChest { name = u.pendingChest, tier = u.pendingTier };
				u.pendingChest = null;
				if (cmd == ApiProtocol.USER_ADD_CHEST_WITH_FTUE)
				{
					u.ftueChests++;
				}
				return D("chest_name", u.chests[slot].name, "tier_bonus", u.chests[slot].tier, "chest_slot_number", slot,
					"is_ftue_completed", QrCompleted(u), "ftue_chest_cnt", u.ftueChests);
			}

			case ApiProtocol.USER_UNLOCK_CHEST:
			{
				// one chest at a time runs its timer (ChestData cooltime)
				ApiChest chest = Slot(u, (int)a[1].n);
				Check(chest.unlockTime == null, ReturnCode.ERR_USER_CHEST_UNLOCKED_ALREADY);
				Check(u.chests.All(c => c == null || c.unlockTime == null || c.unlockTime.Value.AddSeconds(Chest(c.name, c.tier).cooltime) <= now),
					ReturnCode.ERR_USER_CHEST_STILL_UNLOCKED);
				chest.unlockTime = now;
				return D("chest_slot_number", (int)a[1].n, "open_request_datetime2", Z(now));
			}

			case ApiProtocol.USER_BUY_ITEM:
			{
				// gold or a heart refill, paid in gems
				ShopData item = ForSale(Decode(a[1].str));
				Check(item.type == "gold" || item.type == "heart", ReturnCode.ERR_SHOP_INVALID_ITEM_TYPE);
				u.ChargeHearts(now);
				Check(item.type == "gold" || u.hearts < ApiAccount.MAX_HEARTS, ReturnCode.ERR_SHOP_OUT_OF_STOCK);
				Check(u.gems >= item.sale_price, ReturnCode.ERR_SHOP_NOT_ENOUGH_CURRENCY);
				u.gems -= item.sale_price;
				if (item.type == "gold")
				{
					u.gold += item.quantity;
				}
				else
				{
					u.hearts = Math.Min(ApiAccount.MAX_HEARTS, u.hearts + item.quantity);
					u.heartTime = now;
				}
				return D("reward_type", item.type == "gold" ? "GOLD" : "HEART", "reward_value", item.type == "gold" ? item.quantity : u.hearts,
					"cost_type", "DIAMOND", "cost_value", item.sale_price, "c_dttm", Z(u.heartTime));
			}

			case ApiProtocol.USER_START_PVE_STAGE:
				u.ChargeHearts(now);
				Check(u.hearts > 0, ReturnCode.ERR_USER_NOT_ENOUGH_HEART);
				u.UseHeart(now);
				u.pveStarted = true;
				return D("heart_cnt", u.hearts, "c_dttm", Z(u.heartTime));

			case ApiProtocol.USER_RESTORE_PVE_STAGE:
				if (u.pveStarted)
				{
					u.GiveHeart(now);
				}
				u.pveStarted = false;
				return D("heart_cnt", u.hearts);

			case ApiProtocol.USER_FINISH_PVE_STAGE:
				return FinishPvE(u, (int)a[1].n, (int)a[2].n == 1, now);

			case ApiProtocol.USER_FINISH_PVP_STAGE:
				return FinishPvP(u, (int)a[1].n == 1, (int)a[2].n == 1, (int)a[5].n);

			case ApiProtocol.USER_EXCHANGE_DIAMOND_TO_GOLD:
			{
				// the gold missing to the amount asked, GOLD_PER_GEM a gem
				int added = Math.Max(0, (int)a[1].n - u.gold), used = (added + GOLD_PER_GEM - 1) / GOLD_PER_GEM;
				Check(u.gems >= used, ReturnCode.ERR_USER_NOT_ENOUGH_DIAMOND);
				u.gems -= used;
				u.gold += added;
				return D("gold_cnt", u.gold, "diamond_cnt", u.gems, "added_gold_cnt", added, "used_diamond_cnt", used);
			}

			case ApiProtocol.USER_CHARGE_HEART:
				// the server counts the time itself; the '-' of the sequence are hearts spent offline
				u.ChargeHearts(now);
				foreach (char spent in a[2].str.Where(x => x == '-'))
				{
					u.UseHeart(now);
				}
				return D("heart_cnt", u.hearts, "c_dttm", Z(u.heartTime));

			case ApiProtocol.USER_GET_DAILY_QUEST:
				// the empty slots are filled QUEST_HOURS after the last issue
				if (u.quests.Count < DAILY_QUESTS && now >= u.questTime.AddHours(QUEST_HOURS))
				{
					foreach (JSONObject row in _quests.Where(q => u.quests.All(x => x.id != (int)q["id"].n)).OrderBy(q => _random.Next()).Take(DAILY_QUESTS - u.quests.Count).ToList())
					{
						u.quests.Add(new ApiQuest { id = (int)row["id"].n, mapId = _state.nextMapId++, issued = now });
					}
					u.questTime = now;
				}
				return u.quests.Select(q => D("q_id", q.id, "map_id", q.mapId, "q_dttm", U(q.issued))).ToList();

			case ApiProtocol.USER_SET_DAILY_QUEST_CLAIM:
			case ApiProtocol.USER_SET_DAILY_QUEST_FORFEIT:
			{
				ApiQuest quest = u.quests.Find(q => q.mapId == (int)a[1].n);
				Check(quest != null, ReturnCode.ERR_USER_INVALID_QUEST);
				u.quests.Remove(quest);
				if (cmd == ApiProtocol.USER_SET_DAILY_QUEST_FORFEIT)
				{
					return D();
				}
				QuestData data = QuestData.Get(quest.id);
				u.gold += data.gold_reward;
				u.gems += data.gem_reward;
				return D("reward_gold_cnt", data.gold_reward, "reward_gem_cnt", data.gem_reward);
			}

			case ApiProtocol.USER_SET_DAILY_SPIN:
				return Spin(u, now);

			case ApiProtocol.SHOP_BUY_ITEM_GOOGLE:
			case ApiProtocol.SHOP_BUY_ITEM_APPLE:
				return BuyProduct(u, cmd, a);
		}
		throw new ApiError(ReturnCode.ERR_DB);
	}

	Dictionary<string, object> Login(string accountSN, int pveStage, DateTime now)
	{
		long id;
		if (!_state.logins.TryGetValue(accountSN, out id))
		{
			// a new account: the first three creatures of the table make the team
			PvPData practice = PvPData.Get("pvp_practice");
			id = _state.nextId++;
			ApiAccount fresh = new ApiAccount { id = id, name = "Sprout" + id, created = now, heartTime = now, gold = START_GOLD, gems = START_GEMS, tier = practice.id, tierName = practice.name };
			for (int i = 0; i < _creatures.Count; i++)
			{
				fresh.creatures[_creatures[i]] = new ApiCreature { count = i < 3 ? 1 : 0, team = i < 3 ? i + 1 : 0 };
			}
			_state.logins[accountSN] = id;
			_state.accounts[id] = fresh;
		}
		ApiAccount u = _state.accounts[id];
		u.pveStage = Math.Max(u.pveStage, pveStage);
		u.RefreshSpins(now, SPIN_COOLTIME);
		return D("account_id", u.id, "user_id", u.id, "login_date", Unix(now), "user_name", u.name, "pvp_win_cnt", u.wins, "pvp_loss_cnt", u.losses,
			"player_level", u.level, "creature_upgrade_cnt", u.xp, "pvp_tier", u.tier, "pvp_tier_name", u.tierName, "gold_cnt", u.gold, "diamond_cnt", u.gems,
			"chest_slot_cnt", User.MAX_CHEST_SLOTS, "running_medal_cnt", u.medals, "accumulated_medal_cnt", u.medalsTotal, "trophy_cnt1", 0, "trophy_cnt2", 0,
			"trophy_quest_starttime1", Unix(u.created), "trophy_quest_starttime2", Unix(u.created.AddMinutes(User.COOLDOWN_QUEST_WIN)),
			"is_qr_completed", QrCompleted(u), "is_ftue_completed", QrCompleted(u), "ftue_chest_cnt", u.ftueChests, "pve_stage_no", u.pveStage,
			"pve_last_reward_stage", u.pveRewardStage, "buy_starterpack_no", u.packageNo, "server_date", Z(now), "ad_view_cnt", u.spins,
			"ad_cooltime", SPIN_COOLTIME, "daily_spin", 1, "ad_view_time", u.spinTime == default(DateTime) ? string.Empty : Z(u.spinTime),
			"creatures", _creatures.Select(n => D("c_lvl", CreatureData.Get(n, u.creatures[n].level).id, "name", n, "cnt", u.creatures[n].count,
				"level", u.creatures[n].level, "a_idx", u.creatures[n].team)).ToList(),
			"chests", Enumerable.Range(0, u.chests.Length).Where(i => u.chests[i] != null).Select(i => D("name", u.chests[i].name, "tier_bonus", u.chests[i].tier,
				"chest_slot_number", i, "open_request_datetime", u.chests[i].unlockTime == null ? 0 : Unix(u.chests[i].unlockTime.Value),
				"open_request_datetime2", u.chests[i].unlockTime == null ? null : Z(u.chests[i].unlockTime.Value))).ToList());
	}

	// Cards and gold by UpgradeData; each upgrade is a point of xp, and a player level (ExpData) brings the level-up chest.
	List<Dictionary<string, object>> Upgrade(ApiAccount u, int levelId)
	{
		ApiCreature c = Creature(u, levelId);
		int cards = UpgradeData.GetNextCostCard(c.level), gold = UpgradeData.GetNextCostGold(c.level);
		Check(Owned(c) && cards >= 0 && c.count >= cards, ReturnCode.ERR_USER_CREATURE_NOT_FOUND);
		Check(u.gold >= gold, ReturnCode.ERR_USER_NOT_ENOUGH_GOLD);
		c.count -= cards;
		u.gold -= gold;
		c.level++;
		u.xp++;
		List<Dictionary<string, object>> rows = new List<Dictionary<string, object>> {
			Row(UPGRADE, "CREATURE_LEVEL_ID", string.Empty, levelId), Row(UPGRADE, "CREATURE_LEVEL", string.Empty, c.level),
			Row(UPGRADE, "COST_CARD", string.Empty, cards), Row(UPGRADE, "COST_GOLD", string.Empty, gold) };
		if (ExpData.GetLevel(u.xp) > u.level)
		{
			u.level = ExpData.GetLevel(u.xp);
			rows.AddRange(Open(u, Chest(LEVEL_UP_CHEST, 0), UPGRADE, "CHEST_REWARD_"));
		}
		rows.Add(Row(UPGRADE, "TOTAL_CARD", string.Empty, c.count));
		rows.Add(Row(UPGRADE, "TOTAL_GOLD", string.Empty, u.gold));
		rows.Add(Row(UPGRADE, "PLAYER_LEVEL", string.Empty, u.level));
		return rows;
	}

	// A won stage gives back the heart its start took; a first clear moves the progress on and brings the stage's gold and creature.
	Dictionary<string, object> FinishPvE(ApiAccount u, int stage, bool cleared, DateTime now)
	{
		if (cleared && u.pveStarted)
		{
			u.GiveHeart(now);
		}
		u.pveStarted = false;
		u.ChargeHearts(now);
		string creature = string.Empty;
		int count = 0;
		if (cleared && stage > u.pveStage)
		{
			JSONObject row = _pve.Find(p => (int)p["stage_no"].n == stage);
			if (row != null)
			{
				u.gold += (int)row["gold_reward"].n;
				if (row["item_rewards"].list.Count > 0)
				{
					creature = row["item_rewards"][0]["type"].str;
					count = (int)row["item_rewards"][0]["quantity"].n;
					u.creatures[creature].count += count;
				}
			}
			u.pveStage = stage;
		}
		return D("gold_cnt", u.gold, "diamond_cnt", u.gems, "heart_cnt", u.hearts, "reward_creature_cnt", count, "reward_creature_name", creature);
	}

	// Medals as the client counts them (EloData); the tier by PvPData once the qualifying rounds are won; a win brings the tier's gold and chest.
	Dictionary<string, object> FinishPvP(ApiAccount u, bool win, bool restore, int medals)
	{
		if (win)
		{
			u.wins++;
		}
		else
		{
			u.losses++;
		}
		u.medals = Math.Max(0, u.medals + medals);
		u.medalsTotal += medals;
		PvPData tier = PvPData.Get("pvp_practice");
		if (QrCompleted(u) == 1)
		{
			// promoted at rank_req, demoted below rank_demo
			PvPData by = PvPData.GetByMedalCount(u.medals, medals), current = PvPData.Get(u.tier);
			bool up = by.id > current.id;
			tier = current.id == tier.id || up == (medals >= 0) ? by : current;
		}
		u.tier = tier.id;
		u.tierName = tier.name;
		string chest = string.Empty;
		if (win)
		{
			u.gold += _random.Next(tier.gold_reward_min, tier.gold_reward_max + 1);
			if (!restore && tier.item_rewards.Count > 0)
			{
				chest = u.pendingChest = tier.item_rewards[_random.Next(tier.item_rewards.Count)];
				u.pendingTier = Chest(chest, tier.id).tierbonus;
			}
		}
		return D("user_name", u.name, "pvp_win_cnt", u.wins, "pvp_loss_cnt", u.losses, "pvp_tier", u.tier, "pvp_tier_name", u.tierName,
			"gold_cnt", u.gold, "diamond_cnt", u.gems, "chest_slot_cnt", User.MAX_CHEST_SLOTS, "running_medal_cnt", u.medals,
			"accumulated_medal_cnt", u.medalsTotal, "is_qr_completed", QrCompleted(u), "chest_name", chest);
	}

	// A slot of the wheel by its chance: gold, gems, or a chest opened at once; then what is left of the spins.
	List<Dictionary<string, object>> Spin(ApiAccount u, DateTime now)
	{
		u.RefreshSpins(now, SPIN_COOLTIME);
		Check(u.spins > 0, ReturnCode.ERR_USER_AD_VIEW_COOLDOWN);
		JSONObject slot = Pick(_wheel, w => w["chance"].n);
		List<Dictionary<string, object>> rows = new List<Dictionary<string, object>> { Row(SPIN, "INDEX", string.Empty, (int)slot["id"].n) };
		if (!string.IsNullOrEmpty(slot["item_reward"].str))
		{
			rows.AddRange(Open(u, Chest(slot["item_reward"].str, 0), SPIN, string.Empty));
		}
		else
		{
			rows.Add(Row(SPIN, "GOLD", string.Empty, (int)slot["gold"].n));
			rows.Add(Row(SPIN, "GEM", string.Empty, (int)slot["gem"].n));
			u.gold += (int)slot["gold"].n;
			u.gems += (int)slot["gem"].n;
		}
		u.spins--;
		u.spinTime = now;
		rows.Add(Row(SPIN, "ADVIEW", U(now), u.spins));
		return rows;
	}

	// An in-app purchase: the receipt the billing issued (JSON naming the product; Base64 for Google, Base64 or plain for Apple), once;
	// a package (PackageData) or gems (the shop's "gem" items).
	Dictionary<string, object> BuyProduct(ApiAccount u, ApiProtocol cmd, List<JSONObject> a)
	{
		string product = a[1].str, receipt = a[2].str;
		try
		{
			receipt = Decode(receipt);
		}
		catch (FormatException)
		{
		}
		JSONObject r = receipt.TrimStart().StartsWith("{") ? new JSONObject(receipt) : new JSONObject();
		Check(r["productId"] != null && r["productId"].str == product && !_state.receipts.Contains(receipt), ReturnCode.ERR_SHOP_NOT_RECEIPT_VERIFIED);
		List<PackageData> packages = PackageData.GetAll();
		PackageData package = packages.Find(p => p.package == product);
		ShopData gems = ShopData.Get(product);
		Check(package != null || (gems != null && gems.type == "gem"), ReturnCode.ERR_SHOP_NOT_FOR_SALE);
		_state.receipts.Add(receipt);
		if (package != null)
		{
			u.creatures[package.creature].count += package.creature_count;
			u.gold += package.gold_count;
			u.gems += package.gem_count;
			u.packageNo = Math.Max(u.packageNo, packages.IndexOf(package) + 1);
		}
		else
		{
			u.gems += gems.quantity;
		}
		return D("product_id", product, "order_id", r["orderId"] != null ? r["orderId"].str : string.Empty, "price", a[a.Count - 1].n, "verified_yn", "Y",
			"shop_code", cmd == ApiProtocol.SHOP_BUY_ITEM_GOOGLE ? "GOOGLE" : "APPLE", "reward_type", package != null ? "CHEST" : "DIAMOND",
			"reward_gem", package != null ? package.gem_count : gems.quantity, "reward_gold", package != null ? package.gold_count : 0,
			"reward_creature_name", package != null ? package.creature : string.Empty, "reward_creature_cnt", package != null ? package.creature_count : 0,
			"buy_starterpack_no", u.packageNo);
	}

	// Opens a chest by its ChestData row: cards (each of a rarity by the row's rarity_n, then a creature of it), gold and gems in its ranges.
	List<Dictionary<string, object>> Open(ApiAccount u, ChestData chest, string[] keys, string prefix)
	{
		Dictionary<string, int> cards = new Dictionary<string, int>();
		for (int i = _random.Next(chest.card_min, chest.card_max + 1); i > 0; i--)
		{
			int rarity = Pick(Enumerable.Range(0, chest.rarity.Length).Where(r => _rarities[r].Any()).ToList(), r => chest.rarity[r]);
			string name = _rarities[rarity].ElementAt(_random.Next(_rarities[rarity].Count()));
			cards[name] = cards.TryGetValue(name, out int n) ? n + 1 : 1;
		}
		int gold = _random.Next(chest.gold_min, chest.gold_max + 1), gems = _random.Next(chest.gem_min, chest.gem_max + 1);
		u.gold += gold;
		u.gems += gems;
		List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
		foreach (KeyValuePair<string, int> card in cards)
		{
			u.creatures[card.Key].count += card.Value;
			rows.Add(Row(keys, prefix + "CREATURE", card.Key, card.Value));
		}
		rows.Add(Row(keys, prefix + "GOLD", string.Empty, gold));
		rows.Add(Row(keys, prefix + "GEM", string.Empty, gems));
		return rows;
	}

	T Pick<T>(List<T> items, Func<T, float> chance)
	{
		double x = _random.NextDouble() * items.Sum(i => chance(i));
		foreach (T item in items)
		{
			if ((x -= chance(item)) < 0)
			{
				return item;
			}
		}
		return items[items.Count - 1];
	}

	ShopData ForSale(string name)
	{
		ShopData item = ShopData.Get(name);
		Check(item != null && item.sale_price > 0, ReturnCode.ERR_SHOP_NOT_FOR_SALE);
		return item;
	}

	ApiChest Slot(ApiAccount u, int slot)
	{
		Check(slot >= 0 && slot < u.chests.Length && u.chests[slot] != null, ReturnCode.ERR_USER_CHEST_NOT_FOUND);
		return u.chests[slot];
	}

	static ChestData Chest(string name, int tierBonus)
	{
		return ChestData.Get(name, tierBonus) ?? ChestData.Get(name);
	}

	static ApiCreature Creature(ApiAccount u, int levelId)
	{
		CreatureData data = CreatureData.Get(levelId);
		Check(data != null && u.creatures.ContainsKey(data.name), ReturnCode.ERR_USER_CREATURE_NOT_FOUND);
		return u.creatures[data.name];
	}

	static bool Owned(ApiCreature c)
	{
		return c.count > 0 || c.level > 1;
	}

	static int QrCompleted(ApiAccount u)
	{
		return u.wins >= QualifyRound.PART_MAX ? 1 : 0;
	}

	static void Check(bool ok, int errno)
	{
		if (!ok)
		{
			throw new ApiError(errno);
		}
	}

	static Dictionary<string, object> Row(string[] keys, string type, string name, int value)
	{
		return D(keys[0], type, keys[1], name, keys[2], value);
	}

	static Dictionary<string, object> D(params object[] pairs)
	{
		Dictionary<string, object> d = new Dictionary<string, object>();
		for (int i = 0; i < pairs.Length; i += 2)
		{
			d[(string)pairs[i]] = pairs[i + 1];
		}
		return d;
	}

	static string Json(object value)
	{
		return JsonSerializer.Serialize(value, Options);
	}

	static string Decode(string base64)
	{
		return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
	}

	static long Unix(DateTime utc)
	{
		return (long)(utc - DateTime.UnixEpoch).TotalSeconds;
	}

	// Times the client turns to UTC itself ("Z") and times it reads as they are (UTC without a zone).
	static string Z(DateTime utc)
	{
		return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
	}

	static string U(DateTime utc)
	{
		return utc.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
	}
}
