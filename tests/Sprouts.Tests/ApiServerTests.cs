/*
 * Runs the game's ApiSender and AccountManager against an ApiServer started for each test, so
 * every test begins from a freshly logged-in account. The constructor points AuthConfig at the new
 * server, replaces any earlier ApiSender and loads the tables and saved player at most once per
 * process. It then logs in. Dispose clears the team and stops the server. Errno sends one request
 * and runs the world until its answer arrives.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

// The game's own ApiSender and AccountManager against the API server stand-in: a new account, a change the next login shows, the errors.
[Collection("Player")]
public class ApiServerTests : IDisposable
{
	/// <summary>
	/// Set on first construction so the one-time loading below is not repeated by later tests.
	/// </summary>
	static bool s_Loaded;
	readonly ApiServer _server;

	// A server of its own for each test (a new ApiSender for it), and the tables and saved player as InitManager loads them.
	public ApiServerTests()
	{
		World.Setup();
		_server = ApiServer.Start(0, 0, Application.version, null);
		AuthConfig.API_SRV_URL = "http://127.0.0.1:" + _server.Port;
		ApiSender old = UnityEngine.Object.FindObjectOfType<ApiSender>();
		if (old != null)
		{
			UnityEngine.Object.Destroy(old.gameObject);
			Player.RunFrame();
		}
		if (!InitManager.Initialized && !s_Loaded)
		{
			s_Loaded = true;
			CheckInternet.Init();
			Singleton<Configure>.Instance.defaultCreatures = new[] { 101, 201, 301 };
			PvEMapData.Init(Resources.Load<TextAsset>("Data/pve_map"));
			QualifyRound.Init();
			Singleton<AccountManager>.Instance.LoadFromFile();
			Singleton<QuestManager>.Instance.LoadFromFile();
		}
		// Logging in here gives each test the new account's starting state.
		Login();
	}

	// Leaves no team behind for a test that loads the saved player after this one.
	public void Dispose()
	{
		AccountManager.CurrentUser.RemoveCreatures();
		_server.Stop();
	}

	[Fact]
	public void NewAccountLogsInAndTheNextLoginShowsItsChanges()
	{
		User user = AccountManager.CurrentUser;
		Assert.True(user.UserId > 0);
		Assert.Equal(0, user.PvEStageNo);
		Assert.Equal(ApiServer.START_GOLD, user.CurrentGold);
		Assert.Equal(3, user.GetTeams().Count);
		// An errno of 0 is success.
		Assert.Equal(0, Errno(cb => ApiSender.Instance.P_USER_CHANGE_NAME("Tester", cb)));
		Assert.Equal(0, Errno(cb => ApiSender.Instance.P_USER_BUY_ITEM("item_gold_small", cb)));
		// The local values are overwritten, so the asserts after Login can pass only with what the
		// server kept.
		user.UserName = "Someone";
		user.CurrentGold = 0;
		Login();
		Assert.Equal("Tester", user.UserName);
		// Gold rises by the pack's quantity, and gems fall by its sale_price.
		Assert.Equal(ApiServer.START_GOLD + ShopData.Get("item_gold_small").quantity, user.CurrentGold);
		Assert.Equal(ApiServer.START_GEMS - ShopData.Get("item_gold_small").sale_price, user.CurrentGem);
	}

	[Fact]
	public void NotEnoughGemsForTheGoldAsked()
	{
		Assert.Equal(ReturnCode.ERR_USER_NOT_ENOUGH_DIAMOND, Errno(cb => ApiSender.Instance.P_USER_EXCHANGE_DIAMOND_TO_GOLD(10000, cb)));
		Assert.Equal(ApiServer.START_GEMS, AccountManager.CurrentUser.CurrentGem);
	}

	[Fact]
	public void NoHeartLeftForAStageAndTheQuitOneComesBack()
	{
		// Each start costs a heart, so MAX_HEARTS starts use them all up and the next start is
		// refused; restoring a stage gives one back.
		for (int i = 0; i < ApiAccount.MAX_HEARTS; i++)
			Assert.Equal(0, Errno(cb => ApiSender.Instance.P_USER_START_PVE_STAGE(cb)));
		Assert.Equal(0, AccountManager.CurrentUser.Heart);
		Assert.Equal(ReturnCode.ERR_USER_NOT_ENOUGH_HEART, Errno(cb => ApiSender.Instance.P_USER_START_PVE_STAGE(cb)));
		Assert.Equal(0, Errno(cb => ApiSender.Instance.P_USER_RESTORE_PVE_STAGE(cb)));
		Assert.Equal(1, AccountManager.CurrentUser.Heart);
	}

	[Fact]
	public void ShopRefusesWhatItsRulesForbid()
	{
		Assert.Equal(ReturnCode.ERR_SHOP_NOT_FOR_SALE, Errno(cb => ApiSender.Instance.P_USER_BUY_ITEM("com.belsalin.sprouts.gem_small", cb)));
		Assert.Equal(ReturnCode.ERR_SHOP_OUT_OF_STOCK, Errno(cb => ApiSender.Instance.P_USER_BUY_ITEM("item_fill_max_heart", cb)));
		Assert.Equal(ReturnCode.ERR_SHOP_NOT_ENOUGH_CURRENCY, Errno(cb => ApiSender.Instance.P_USER_GACHA_OPEN_SHOP("item_gacha_large", cb)));
		Assert.Equal(ReturnCode.ERR_SHOP_INVALID_ITEM_TYPE, Errno(cb => ApiSender.Instance.P_USER_BUY_ITEM("item_gacha_medium", cb)));
		// None of the refused purchases touched the gems.
		Assert.Equal(ApiServer.START_GEMS, AccountManager.CurrentUser.CurrentGem);
	}

	static void Login()
	{
		bool? ok = null;
		// ok stays null until RequestUserInfo's callback reports success or failure.
		Singleton<AccountManager>.Instance.RequestUserInfo(0, success => ok = success);
		World.RunUntil(() => ok != null);
		Assert.True(ok);
	}

	static int Errno(Action<OnApiCallBack> send)
	{
		JSONObject answer = null;
		send(recv => answer = recv);
		World.RunUntil(() => answer != null);
		// errno arrives as a JSON number, read through n and cast to int.
		return (int)answer["errno"].n;
	}
}
