using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// In-app purchases through the game's IAPManager, ApiSender and AccountManager against the API server stand-in: the billing
// stand-in declines every purchase unless the test itself pays for it.
[Collection("Player")]
public class PurchaseTests : IDisposable
{
	const string GEMS = "com.belsalin.sprouts.gem_small";
	readonly ApiServer _server;
	/// <summary>
	/// Destroyed in Dispose, so one test's objects don't reach the next.
	/// </summary>
	readonly List<GameObject> _made = new List<GameObject>();   // a test's own objects, gone with it

	public PurchaseTests()
	{
		World.Setup();

		// A server of its own on free ports for each test.
		_server = ApiServer.Start(0, 0, Application.version, null);
		AuthConfig.API_SRV_URL = $"http://127.0.0.1:{_server.Port}";
		AuthConfig.VERSION_URL = $"http://127.0.0.1:{_server.Port}/s3_1_0_0/version.json";
		// ApiSender outlives scene loads, so one left by an earlier test would still point at that
		// test's server.
		ApiSender old = UnityEngine.Object.FindObjectOfType<ApiSender>();   // one made for another server: a new one for this one
		if (old != null)
		{
			UnityEngine.Object.Destroy(old.gameObject);
			// Destroy takes effect at the end of the frame; the frame runs before Instance makes
			// the new one.
			Player.RunFrame();
		}
		// The tables stay loaded for the process, so they are loaded only once.
		if (!InitManager.Initialized)
		{
			Singleton<Configure>.Instance.defaultCreatures = new[] { 101, 201, 301 };
			// GetHashCode is called only to create the instance.
			Singleton<InitManager>.Instance.GetHashCode();
			World.RunUntil(() => InitManager.Initialized);
		}
		SignIn();
		// A WarningPopup in the scene, so a failed purchase has a popup to open.
		new GameObject("WarningPopup").AddComponent<WarningPopup>();
		Singleton<IAPManager>.Instance.GetHashCode();
	}

	public void Dispose()
	{
		_server.Stop();
		foreach (GameObject go in _made)
			UnityEngine.Object.Destroy(go);
		Player.RunFrame();
	}

	[Fact]
	public void UnpaidPurchaseFailsAndCreditsNothing()
	{
		Assert.True(IAPManager.Initialized);
		Assert.Equal("$4.99", IAPManager.Instance.GetProduct("com.belsalin.sprouts.starter1").metadata.localizedPriceString);
		int gems = AccountManager.CurrentUser.CurrentGem;

		IAPManager.Instance.Purchase(GEMS);
		Player.Run(0.5f);
		Assert.True(WarningPopup.IsOpen);
		Assert.Equal(gems, AccountManager.CurrentUser.CurrentGem);
		// A new sign-in reloads the server's count, so a credit made only on the client would show
		// here.
		SignIn();   // the server's count
		Assert.Equal(gems, AccountManager.CurrentUser.CurrentGem);
	}

	[Fact]
	public void PaidPurchaseSendsTheReceiptAndTheGemsArrive()
	{
		int gems = AccountManager.CurrentUser.CurrentGem, bought = ShopData.Get(GEMS).quantity;

		StandardPurchasingModule.PayNextPurchaseForTest();
		IAPManager.Instance.Purchase(GEMS);
		World.RunUntil(() => AccountManager.CurrentUser.CurrentGem == gems + bought);
		Assert.False(WarningPopup.IsOpen);
		SignIn();   // the server's count
		Assert.Equal(gems + bought, AccountManager.CurrentUser.CurrentGem);
	}

	// The starter pack (from stage 15) and the shop's in-app item, paid by the test: the package's chest opens in the
	// gacha with its creatures, gold and gems, the next package is offered; the shop item's gems arrive.
	[Fact]
	public void PaidStarterPackOpensItsChestAndShopItemBringsGems()
	{
		bool done = false;
		// Finishing stage 15 makes the starter pack available.
		Singleton<ApiSender>.Instance.P_USER_FINISH_PVE_STAGE(15, true, 0, 0, 0, 0, 0, 0, recv => done = true);
		World.RunUntil(() => done);
		SignIn();
		// Reloaded after the sign-in, so the package offered follows the new stage.
		PackageData.Reload();
		GameObject audio = new GameObject("AudioManager");   // as in "1.Login", with its two sources
		audio.AddComponent<AudioSource>();
		audio.AddComponent<AudioSource>();
		audio.AddComponent<AudioManager>();
		Make<GachaStage>().goContent.SetActive(false);
		Make<UITopGem>();
		Make<UICollectCurrency>();
		PackagePopup pack = Make<PackagePopup>();
		User user = AccountManager.CurrentUser;
		int gems = user.CurrentGem, gold = user.CurrentGold;

		PackagePopup.Open();
		Assert.Equal("$4.99", pack.price.text);
		StandardPurchasingModule.PayNextPurchaseForTest();
		pack.OnBuyPressed();
		World.RunUntil(() => GachaStage.IsOpen);
		Assert.Equal("creature_mole", user.openGachaCreatures[0].name);
		Assert.Equal(10, user.openGachaCreatures[0].getCount);
		// The pack adds 100 gems and 2000 gold.
		Assert.Equal(new[] { gems + 100, gold + 2000 }, new[] { user.CurrentGem, user.CurrentGold });
		Assert.Equal("com.belsalin.sprouts.starter2", PackageData.Current.package);

		UIShopItem gemItem = Make<UIShopItem>();
		gemItem.itemType = ShopItemType.INAPP;
		gemItem.shopItemName = GEMS;
		StandardPurchasingModule.PayNextPurchaseForTest();
		gemItem.OnPressed();
		// 200 gems in all: the pack's 100 plus the shop item's 100.
		World.RunUntil(() => user.CurrentGem == gems + 200);
		SignIn();   // the server's count
		// The package count is 1 after one pack.
		Assert.Equal(new[] { gems + 200, gold + 2000, 1 }, new[] { AccountManager.CurrentUser.CurrentGem, AccountManager.CurrentUser.CurrentGold, AccountManager.CurrentUser.BuyPackageNo });
	}

	T Make<T>() where T : Component
	{
		_made.Add(new GameObject(typeof(T).Name));
		return _made[_made.Count - 1].AddComponent<T>();
	}

	static void SignIn()
	{
		bool done = false;
		// done is set only on errno 0.
		Singleton<ApiSender>.Instance.P_ACCOUNT_GET_LOGIN_NPSN(Singleton<StoreManager>.Instance.AccountSN, 0, 0, recv => done = (int)recv["errno"].n == 0);
		World.RunUntil(() => done);
	}
}
