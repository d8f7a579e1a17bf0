using System.Collections.Generic;
using Xunit;

// Purchases and sign-in from the lobby (the paid purchases, which only a test's own call can pay, are in PurchaseTests).
public class StoreJobTests
{
	// The shop's in-app gem item and the starter pack's buy, unpaid: the billing declines, the failure shows, no gems.
	[Fact]
	public void UnpaidShopItemAndStarterPackShowTheFailure()
	{
		// Part 0 holds the output before the first screen, including the gem item's decline. Parts
		// 1 and 2 each start with a screen dump.
		string[] screens = HostRun.Run(LobbyTests.ToLobby + "press UIShopItem#2.OnPressed\nwait 1\nscreen\npress WarningPopup.OnClosePressed\n"
			+ "press LobbyStage.OnStarterPackPressed\nwait 0.5\npress PackagePopup.OnBuyPressed\nwait 1\nscreen\nquit\n").Split("> screen\n");
		Assert.Contains("Purchase declined (unpaid): com.belsalin.sprouts.gem_small", screens[0]);
		Assert.Contains("Purchase declined (unpaid): com.belsalin.sprouts.starter1", screens[1]);
		// The failure warning opens over the starter pack popup.
		Assert.Contains("[screen] popups: WarningPopup, PackagePopup\n", screens[2]);
		Assert.Contains("[screen] text PackagePopup/price: $4.99", screens[2]);
		Assert.Contains("[screen] text PackagePopup/discout: 70%\n", screens[2]);
		for (int i = 1; i < 3; i++)
		{
			Assert.Contains("[screen] text WarningPopup/msg: The purchase could not be completed.", screens[i]);
			// Neither declined purchase changes the 20 gems.
			Assert.Contains("[screen] text LobbyStage/userGem: 20", screens[i]);
		}
	}

	// The settings' Facebook connect signs in the test identity, reads its Graph profile, connects it to the account
	// (the re-login with the Facebook id finds the same player), back in the lobby; then the disconnect logs in as the guest again.
	[Fact]
	public void FacebookConnectAndDisconnectFromSettings()
	{
		const string settings = "press LobbyStage.OnSettingPressed\nwait 0.5\nscreen\n";
		// The test identity is given as "id:name".
		string[] screens = HostRun.Run(new Dictionary<string, string> { { "SPROUTS_FACEBOOK_USER", "4242:Fern Tester" } }, LobbyTests.ToLobby + settings
			+ "press SettingPopup.OnFacebookConnect\nwait 6\n" + settings + "press SettingPopup.OnFacebookConnect\nwait 6\n" + settings + "quit\n").Split("> screen\n");
		// Part 1 starts with the settings before connecting, then the connect's log lines follow.
		Assert.Contains("[screen] text SettingPopup/txtFacebook: Connect", screens[1]);
		Assert.Contains("FB UserInfo = {\"id\":\"4242\",\"name\":\"Fern Tester\"}", screens[1]);
		Assert.Contains("RequestLogin=1,4242", screens[1]);
		Assert.Contains("Scene loaded: 2.Lobby", screens[1]);
		Assert.Contains("[screen] text SettingPopup/txtFacebook: Disconnect", screens[2]);
		Assert.Contains("RequestLogin=0,", screens[2]);
		Assert.Contains("Scene loaded: 2.Lobby", screens[2]);
		Assert.Contains("[screen] text SettingPopup/txtFacebook: Connect", screens[3]);
		foreach (string screen in new[] { screens[2], screens[3] })
		{
			Assert.Contains("[screen] scene: 2.Lobby", screen);
			// The same name after both the connect and the disconnect shows it is the same player.
			Assert.Contains("[screen] text LobbyStage/userName: Sprout1001", screen);
			Assert.Contains("[screen] text LobbyStage/nextPvEStage: Coming soon", screen);
		}
	}
}
