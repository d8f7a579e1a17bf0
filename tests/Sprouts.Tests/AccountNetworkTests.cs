/*
 * Checks three account and network rules end to end, sharing two helpers. OverTheWire sends a
 * built packet through Encrypt, a byte copy and Decrypt, so the packet test reads what a peer
 * would receive. Setup loads the data tables and, while the user has no trophy quests yet, the
 * saved player; the login and PvP tests then share that player through AccountManager.CurrentUser.
 * The PvP test serves the API from its own HttpListener, and SavedResults reads back what the user
 * stored in SecurityPlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using UnityEngine;
using Xunit;

// The rules the account and the network rest on: a packet framed by NxPacket read back by the game's packet classes,
// the login answer filling User (and what User saves of it), and the PvP results queued offline replayed by the lobby.
[Collection("Player")]
public class AccountNetworkTests
{
	[Fact]
	public void APacketWrittenByNxPacketReadsBackThroughTheGamesPacketClasses()
	{
		NxPacket sent = new NxPacket((ushort)GCProtocol.GC_USER_LIST_NOTI);
		sent.Write(2);
		sent.Write("acc-1");
		sent.Write("Ann");
		sent.Write("acc-2");
		sent.Write("Bøb");
		// Each string takes a 4-byte length plus 2 bytes per character: "acc-1" is 4 + 10 and
		// "Ann" is 4 + 6. "Bøb" is also 4 + 6, so ø takes no more room than an ASCII letter. With
		// the 4-byte count, the data field is 52 bytes.
		Assert.Equal(4 + (4 + 10) + (4 + 6) + (4 + 10) + (4 + 6), sent.GetDataFieldSize());
		NxPacket got = OverTheWire(sent, 7);
		Assert.Equal(GCProtocol.GC_USER_LIST_NOTI, (GCProtocol)got.GetId());
		// The sequence byte given to Encrypt comes back from GetSeq on the receiving copy.
		Assert.Equal(7, got.GetSeq());
		GC_UserListNoti list = new GC_UserListNoti();
		list.FromStream(got);
		Assert.Equal((ushort)GCProtocol.GC_USER_LIST_NOTI, list.proto);
		// Entries come back in the order written, each reading its account and then its name.
		Assert.Equal(new[] { "acc-1", "acc-2" }, list.userList.Select(u => u.accountSN));
		Assert.Equal(new[] { "Ann", "Bøb" }, list.userList.Select(u => u.userName));

		sent = new NxPacket((ushort)GCProtocol.GC_CHECK_AUTH_RES);
		sent.Write(ReturnCode.CC_RETURN_SIGNIN);
		sent.Write("welcome");
		GC_CheckAuthRes auth = new GC_CheckAuthRes();
		// A return code and then a string: the reader takes fields in exactly the order Write put
		// them.
		auth.FromStream(OverTheWire(sent, 0));
		Assert.Equal(ReturnCode.CC_RETURN_SIGNIN, auth.kReturnCode);
		Assert.Equal("welcome", auth.szSvrMsg);

		// every width the senders use, in order
		sent = new NxPacket((ushort)eCSPacketId.CG_SYNC_BOARD_REQ);
		sent.Write((ushort)65000);
		sent.Write(-5L);
		sent.Write(true);
		sent.Write('x');
		sent.Write(2.5f);
		sent.Write(-1.25);
		got = OverTheWire(sent, 255);
		Assert.Equal(eCSPacketId.CG_SYNC_BOARD_REQ, (eCSPacketId)got.GetId());
		ushort u16 = 0;
		long l = 0;
		bool b = false;
		char c = ' ';
		float f = 0;
		double d = 0;
		// Read picks its width from the ref variable's type, so these calls must follow the write
		// order; one out of place would misread every later field.
		got.Read(ref u16);
		got.Read(ref l);
		got.Read(ref b);
		got.Read(ref c);
		got.Read(ref f);
		got.Read(ref d);
		Assert.Equal(((ushort)65000, -5L, true, 'x', 2.5f, -1.25), (u16, l, b, c, f, d));
	}

	[Fact]
	public void TheLoginAnswerFillsTheUserAndWhatItSavesLoadsBack()
	{
		Setup();
		User user = AccountManager.CurrentUser;
		DateTime now = DateTime.UtcNow;
		string Z(DateTime t) => t.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
		// This is the number of seconds since the Unix epoch, one day ahead, sent as the second
		// trophy quest's start time, which is why its availableTime is expected to be over 23 h
		// away.
		long day = (long)(now.AddDays(1) - DateTime.UnixEpoch).TotalSeconds;
		string answer = "{\"cmd\":" + (int)ApiProtocol.ACCOUNT_GET_LOGIN_NPSN + ",\"errno\":0,\"info\":{\"account_id\":5,\"user_id\":77,\"login_date\":0,"
			+ "\"user_name\":\"Ann\",\"pvp_win_cnt\":3,\"pvp_loss_cnt\":1,\"player_level\":4,\"creature_upgrade_cnt\":12,\"pvp_tier\":0,"
			+ "\"pvp_tier_name\":\"pvp_practice\",\"gold_cnt\":1500,\"diamond_cnt\":40,\"chest_slot_cnt\":4,\"running_medal_cnt\":30,"
			+ "\"accumulated_medal_cnt\":45,\"trophy_cnt1\":2,\"trophy_cnt2\":0,\"trophy_quest_starttime1\":0,\"trophy_quest_starttime2\":" + day + ","
			+ "\"is_qr_completed\":0,\"is_ftue_completed\":1,\"ftue_chest_cnt\":0,\"pve_stage_no\":12,\"pve_last_reward_stage\":10,"
			+ "\"buy_starterpack_no\":0,\"server_date\":\"" + Z(now) + "\",\"ad_view_cnt\":2,\"ad_cooltime\":600,\"daily_spin\":1,\"ad_view_time\":\"\","
			+ "\"creatures\":[{\"c_lvl\":102,\"name\":\"creature_llama\",\"cnt\":5,\"level\":2,\"a_idx\":2},"
			+ "{\"c_lvl\":201,\"name\":\"creature_giraffe\",\"cnt\":0,\"level\":1,\"a_idx\":0},"
			+ "{\"c_lvl\":303,\"name\":\"creature_axolotl\",\"cnt\":1,\"level\":3,\"a_idx\":1}],"
			+ "\"chests\":[{\"name\":\"item_gacha_medium\",\"tier_bonus\":1,\"chest_slot_number\":1,\"open_request_datetime\":0,\"open_request_datetime2\":null},"
			+ "{\"name\":\"item_gacha_small\",\"tier_bonus\":0,\"chest_slot_number\":2,\"open_request_datetime\":1,\"open_request_datetime2\":\"" + Z(now.AddHours(-4)) + "\"},"
			+ "{\"name\":\"item_gacha_large\",\"tier_bonus\":0,\"chest_slot_number\":3,\"open_request_datetime\":1,\"open_request_datetime2\":\"" + Z(now.AddHours(-1)) + "\"}]}}";
		JSONObject passed = null;
		// OnApiReceiver handles the answer by its cmd and hands it on to the callback, so a
		// non-null passed shows the login path ran to its end.
		Singleton<AccountManager>.Instance.OnApiReceiver(new JSONObject(answer), recv => passed = recv);
		Assert.NotNull(passed);

		// Id, name, gold, gems and medals come from user_id, user_name, gold_cnt, diamond_cnt and
		// running_medal_cnt.
		Assert.Equal((77L, "Ann", 1500, 40, 30, 2), (user.UserId, user.UserName, user.CurrentGold, user.CurrentGem, user.CurrentMedal, user.CurrentStar));
		// The team holds the creatures with a nonzero a_idx, ordered by it: axolotl (1) comes
		// before llama (2), and giraffe, with a_idx 0, is left out.
		Assert.Equal(new[] { "creature_axolotl", "creature_llama" }, user.GetTeams().Select(t => t.name));   // by team slot
		// Each creature's c_lvl becomes its cData.id.
		Assert.Equal(new[] { 303, 102 }, user.GetTeams().Select(t => t.cData.id));
		Assert.Equal((5, 2), (user.GetCreature("creature_llama").count, user.GetCreature("creature_llama").level));
		// Chest slots are numbered from 1, as chest_slot_number gives them, so slot 0 is empty.
		Assert.Null(user.GetChest(0));
		// An open_request_datetime of 0 means no unlock was asked for. The cooltime of 28800 s, or
		// 8 h, comes from the chest table, not from the answer.
		Assert.False(user.GetChest(1).unlocking);
		Assert.Equal(28800, user.GetChest(1).cData.cooltime);
		Assert.True(user.GetChest(2).available);   // 3 h to unlock, asked 4 h ago
		// Asked for 1 h ago, the large chest is still counting down, and that alone sets
		// HasCurrentUnlocking.
		Assert.True(user.GetChest(3).unlocking && !user.GetChest(3).available && user.HasCurrentUnlocking);
		Assert.Equal(2, user.hasTrophyQuests[0].trophies);
		Assert.True(user.hasTrophyQuests[1].availableTime > now.AddHours(23));
		Assert.Equal("77", SecurityPlayerPrefs.GetString("SPROUTS_USER_ID", ""));

		User saved = new User();
		// A separate User reading the file shows what the login saved; for example, pve_stage_no
		// 12 becomes PvEStageNo.
		saved.LoadFromFile();
		Assert.Equal((77L, "Ann", 1500, 40, 30, 12), (saved.UserId, saved.UserName, saved.CurrentGold, saved.CurrentGem, saved.CurrentMedal, saved.PvEStageNo));
		Assert.Equal(new[] { "creature_axolotl", "creature_llama" }, saved.GetTeams().Select(t => t.name));
		Assert.Equal(5, saved.GetCreature("creature_llama").count);
		Assert.Equal(("item_gacha_medium", 1), (saved.GetChest(1).name, saved.GetChest(1).tierBonus));
		Assert.True(saved.GetChest(2).available && !saved.GetChest(3).available);
		Assert.Equal(user.GetChest(3).unlockedTime, saved.GetChest(3).unlockedTime);
		Assert.Equal(2, saved.hasTrophyQuests[0].trophies);
	}

	[Fact]
	public void QueuedPvPResultsAreReplayedByTheLobbyAndTheRefusedOneStaysQueued()
	{
		Setup();
		User user = AccountManager.CurrentUser;
		// UserId heads every info array sent, as 77 in the asserts below.
		user.UserId = 77;
		user.UnCommitedPvPResults.List.Clear();
		user.AddUnCommitedPvP(true, 10, 1, 2, 15);
		user.AddUnCommitedPvP(false, 5, 0, 0, -8);
		// Each AddUnCommitedPvP saves the queue, so both results are in the prefs before anything
		// is sent.
		Assert.Equal(2, SavedResults().Count);

		// an API server that takes the first result and refuses the second
		var requests = new List<string>();
		var http = new HttpListener();
		http.Prefixes.Add("http://127.0.0.1:" + World.FreePort() + "/");
		http.Start();
		new Thread(() =>
		{
			while (http.IsListening)
			{
				HttpListenerContext ctx;
				// GetContext throws once the listener is stopped, and that ends this thread.
				try { ctx = http.GetContext(); } catch (Exception) { return; }
				// The request body is form data; its enc field holds the request JSON as text and
				// is kept for the asserts.
				string enc = HttpUtility.ParseQueryString(new StreamReader(ctx.Request.InputStream).ReadToEnd())["enc"];
				string body;
				lock (requests)
				{
					requests.Add(enc);
					// Only the first request gets a success answer, with pvp_win_cnt 4; every
					// later one gets ERR_DB.
					body = requests.Count == 1
						? "{\"cmd\":28,\"errno\":0,\"info\":{\"user_name\":\"Ann\",\"pvp_win_cnt\":4,\"pvp_loss_cnt\":1,\"pvp_tier\":0,\"pvp_tier_name\":\"pvp_practice\","
							+ "\"gold_cnt\":1500,\"diamond_cnt\":41,\"chest_slot_cnt\":4,\"running_medal_cnt\":45,\"accumulated_medal_cnt\":60,\"is_qr_completed\":0}}"
						: "{\"cmd\":28,\"errno\":" + ReturnCode.ERR_DB + "}";
				}
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
		}) { IsBackground = true }.Start();
		AuthConfig.API_SRV_URL = http.Prefixes.First().TrimEnd('/');
		// Any existing ApiSender is destroyed, with a frame run so Destroy takes effect, so the
		// sender used next is a new one made after the URL change.
		ApiSender old = UnityEngine.Object.FindObjectOfType<ApiSender>();
		if (old != null)
		{
			UnityEngine.Object.Destroy(old.gameObject);
			Player.RunFrame();
		}
		CheckInternet.Init();

		// the lobby, opening, sends each queued result as a restored one, a second apart
		LobbyStage lobby = new GameObject("LobbyStage").AddComponent<LobbyStage>();
		List<PvPResult> left;
		try
		{
			// The accepted result leaves the queue and the refused one stays, so waiting for a
			// count of 1 waits for both answers.
			World.RunUntil(() => user.UnCommitedPvPResults.List.Count == 1);
		}
		finally
		{
			// This runs even when the wait fails. The lobby and listener go away, and the queue is
			// taken out and replaced so later tests start with nothing queued.
			UnityEngine.Object.Destroy(lobby.gameObject);
			Player.RunFrame();
			http.Stop();
			left = user.UnCommitedPvPResults.List;
			user.UnCommitedPvPResults.List = new List<PvPResult>();
		}
		Assert.Equal(2, requests.Count);
		Assert.Contains("\"cmd\":28", requests[0]);
		// AddUnCommitedPvP(true, 10, 1, 2, 15) becomes [77,1,1,1,2,15]: the 10 is not sent, and
		// the result goes as a restored one.
		Assert.Contains("\"info\":[77,1,1,1,2,15]", requests[0]);   // win, restored, diamonds, stars, medals
		Assert.Contains("\"info\":[77,0,1,0,0,-8]", requests[1]);
		Assert.Equal(4, user.PvpWinCnt);
		Assert.Equal((false, -8), (left.Single().win, left.Single().getMedal));
		// The refused result is left in the queue and is still saved.
		Assert.Equal(-8, SavedResults().Single().getMedal);
	}

	// What TCPSession does to a packet on its way: sealed with the sender's sequence byte, copied out, read into a new packet, opened.
	static NxPacket OverTheWire(NxPacket sent, byte seq)
	{
		// GetPacketSize bytes of the sealed buffer are copied out, so the receiving packet shares
		// no buffer with the sent one.
		sent.Encrypt(seq);
		byte[] wire = new byte[sent.GetPacketSize()];
		Array.Copy(sent.GetPacketBuffer(), wire, wire.Length);
		NxPacket got = new NxPacket();
		got.CopyToBuffer(wire, wire.Length);
		// The header must check out before Decrypt runs.
		Assert.True(got.IsValidPacket());
		got.Decrypt();
		return got;
	}

	// A fresh data folder, the tables the account reads, and the saved player loaded once as the login scene does.
	static void Setup()
	{
		World.Setup();
		CreatureData.Init(Resources.Load<TextAsset>("Data/creatures"));
		ChestData.Init(Resources.Load<TextAsset>("Data/chests"));
		PvPData.Init(Resources.Load<TextAsset>("Data/pvp"));
		PvEMapData.Init(Resources.Load<TextAsset>("Data/pve_map"));
		Singleton<Configure>.Instance.defaultCreatures = new[] { 101, 201, 301 };
		// The saved player is loaded only while it has no trophy quests, so this happens once
		// across the tests that share AccountManager; QualifyRound.Init must run first.
		if (Singleton<AccountManager>.Instance != null && AccountManager.CurrentUser.hasTrophyQuests.Count == 0)
		{
			QualifyRound.Init();
			Singleton<AccountManager>.Instance.LoadFromFile();
		}
	}

	static List<PvPResult> SavedResults()
	{
		PvPResults saved = new PvPResults();
		// An empty string is the default when nothing has been saved.
		saved.From(new JSONObject(SecurityPlayerPrefs.GetString("SPROUTS_PVP_RESULTS", string.Empty)));
		return saved.List;
	}
}
