using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

// The shop jobs, from the lobby LobbyTests.ToLobby reaches (545 gold, 20 gems, 5 hearts, 20 stars).
public class ShopJobTests
{
	/// <summary>
	/// This closes the greeting popup that the lobby opens with.
	/// </summary>
	const string Lobby = LobbyTests.ToLobby + "press GreetingPopup.OnClosePressed\n";

	// Taps the chest on the gacha stage through its rewards (a new creature's showing closed), then the results are on screen.
	static readonly string OpenChest = string.Concat(Enumerable.Repeat("press UIChest.OnMouseUp\nwait 1.5\npress NewCreaturePopup.OnClosePressed\n", 10)) + "screen\n";

	// The last screen of a run, or the n-th from the end.
	static string Screen(string output, int n = 0)
	{
		// Carriage returns are removed so the "\n"-anchored checks also hold with Windows line
		// ends. Part 0 is the output before the first screen.
		string[] screens = output.Replace("\r", "").Split("[screen] scene: ");
		// n = 0 is the last screen. This throws if the run printed fewer than n + 1 screens.
		return screens[screens.Length - 1 - n];
	}

	// What a chest's results show for gold or gems (none shown: 0), and what the top bar shows.
	static int Reward(string screen, string name)
	{
		// "." does not cross a line break, so the count must be on the line right after its name.
		Match m = Regex.Match(screen, "rewardName: " + name + "\n.*rewardCount: x(\\d+)");
		return m.Success ? int.Parse(m.Groups[1].Value) : 0;
	}

	static int Top(string screen, string name)
	{
		// Thousands separators are removed, so "1,045" reads as 1045.
		return int.Parse(Regex.Match(screen, "UITop" + name + "/user" + name + ": ([\\d,]+)").Groups[1].Value.Replace(",", ""));
	}

	// The star chest (20 stars); a duel's win (the game's own PvPTools) brings a chest to a slot, unlocked its timer runs;
	// a second one opens at once for 18 gems; once the 3 hours are past (the server's unlock time moved back) the first opens free.
	[Fact]
	public void ChestsOpenOnTheGachaStage()
	{
		string data = Path.Combine(Path.GetTempPath(), "sprouts-test-" + Guid.NewGuid().ToString("N"));
		string output = HostRun.Run(Lobby + "press UITopStar.OnGachaPressed\nwait 1\n" + OpenChest + "press GachaPopup.OnClosePressed\nwait 0.5\nscreen\n"
			+ "press PvPTools.OnResultPvP\nwait 3\nscreen\npress UIGachaButton#0.OnGachaPressed\nwait 0.5\nscreen\npress ChestInfoPopup.OnUnlockPressed\nwait 1\n"
			+ "press PvPTools.OnResultPvP\nwait 3\nscreen\npress UIGachaButton#1.OnGachaPressed\nwait 0.5\npress ChestInfoPopup.OnOpenPressed\nwait 1\n" + OpenChest
			+ "press GachaPopup.OnClosePressed\nwait 0.5\nscreen\nquit\n", 180, "--data", data);
		// Counting back from the end, the screens of this run are: 6 the star chest's results, 5
		// the lobby after it, 4 the first win's slot, 3 its ChestInfoPopup, 2 the lobby after the
		// second win, 1 that chest's results, 0 the final lobby.
		Assert.Contains("popups: GachaPopup\n", Screen(output, 6));
		Assert.Contains("text UITopGold/userGold: " + (545 + Reward(Screen(output, 6), "Gold")), Screen(output, 5));
		int gems = 20 + Reward(Screen(output, 6), "Gem");
		Assert.Contains("text UITopGem/userGem: " + gems, Screen(output, 5));
		Assert.Contains("text LobbyStage/gachaButtons0/gachaRemain: Tap to unlock", Screen(output, 4));
		Assert.Contains("text ChestInfoPopup/title: Wooden Chest", Screen(output, 3));
		Assert.Contains("text ChestInfoPopup/unlockTime: 3 H", Screen(output, 3));
		// The chest's drop rates (chests.json's rarity_0..2 of the Wooden Chest)
		Assert.Contains("text ChestInfoPopup/Popup/chestDrop/tip/dropRate0: 70%\n[screen] text ChestInfoPopup/Popup/chestDrop/tip/dropRate1: 25%", Screen(output, 3));
		// A minute has already passed since unlocking, so 3 H shows as 2 h 59 m. "\\n" is a
		// literal backslash-n in the label text.
		Assert.Contains("text LobbyStage/gachaButtons0/gachaRemain: <size=40>Unlocks in</size>\\n<size=35>2 h 59 m</size>", Screen(output, 2));
		Assert.Contains("text LobbyStage/gachaButtons1/gachaRemain: <color=#04FF6DFF>Open now</color>\\n<size=60>18<sprite", Screen(output, 2));
		Assert.Matches("virtual_currency=gem, .*virtual_currency_amount=18, .*source=speedup, action=open_chest", output);
		Assert.Contains("popups: GachaPopup\n", Screen(output, 1));
		Assert.Contains("text UITopGem/userGem: " + (gems - 18 + Reward(Screen(output, 1), "Gem")), Screen(output));
		// The chest opened with gems leaves its slot empty.
		Assert.DoesNotContain("gachaButtons1", Screen(output));

		string file = Path.Combine(data, "api-server.json");
		JsonNode state = JsonNode.Parse(File.ReadAllText(file)), chest = state["accounts"]["1001"]["chests"][0];
		// The unlock time is moved back 3 hours so the 3-hour timer has run out on the next start.
		chest["unlockTime"] = chest["unlockTime"].GetValue<DateTime>().AddHours(-3);
		File.WriteAllText(file, state.ToJsonString());
		output = HostRun.Run("wait 8\npress GreetingPopup.OnClosePressed\nscreen\npress UIGachaButton#0.OnGachaPressed\nwait 1\n" + OpenChest
			+ "press GachaPopup.OnClosePressed\nwait 0.5\nscreen\nquit\n", 120, "--data", data);
		Assert.Contains("text LobbyStage/gachaButtons0/gachaRemain: Open now\n", Screen(output, 2));
		Assert.Contains("popups: GachaPopup\n", Screen(output, 1));
		// Measured against the top bar before opening, because the gold and gems held by then
		// depend on earlier random rewards.
		Assert.Contains("text UITopGold/userGold: " + (Top(Screen(output, 2), "Gold") + Reward(Screen(output, 1), "Gold")), Screen(output));
		Assert.Contains("text UITopGem/userGem: " + (Top(Screen(output, 2), "Gem") + Reward(Screen(output, 1), "Gem")), Screen(output));
	}

	// With 20 gems the 30-gem chest is refused and the 20-gem gold pack bought; an account with 100 gems buys the chest.
	[Fact]
	public void ShopSellsGoldAndChestsForGemsAndRefusesWithoutThem()
	{
		string data = Path.Combine(Path.GetTempPath(), "sprouts-test-" + Guid.NewGuid().ToString("N"));
		string output = HostRun.Run(Lobby + "press UIShopItem#0.OnPressed\nwait 0.5\nscreen\npress ShopItemInfoPopup.OnBuyPressed\nwait 1\nscreen\n"
			+ "press WarningPopup.OnClosePressed\npress UIShopItem#1.OnPressed\npress ShopItemInfoPopup.OnBuyPressed\nwait 3\nscreen\nquit\n", 120, "--data", data);
		Assert.Contains("text ShopItemInfoPopup/title: Silver Chest\n[screen] text ShopItemInfoPopup/gold: 100\n[screen] text ShopItemInfoPopup/creature: 10\n"
			+ "[screen] text ShopItemInfoPopup/price: 30<sprite name=gem>", Screen(output, 2));
		Assert.Contains("text WarningPopup/msg: Not enough gems.", Screen(output, 1));
		Assert.Contains("text UITopGem/userGem: 20", Screen(output, 1));
		// The 20-gem pack takes the gems from 20 to 0. Gold goes from 545 to 1,045, so the pack
		// gives 500.
		Assert.Contains("text UITopGold/userGold: 1,045\n[screen] text UITopGem/userGem: 0", Screen(output));

		string file = Path.Combine(data, "api-server.json");
		// This sets the saved gems to 100 by a text replacement on the account JSON.
		File.WriteAllText(file, File.ReadAllText(file).Replace("\"gems\":0,", "\"gems\":100,"));
		output = HostRun.Run("wait 8\npress GreetingPopup.OnClosePressed\npress UIShopItem#1.OnPressed\nwait 0.5\npress ShopItemInfoPopup.OnClosePressed\n"
			+ "press UIShopItem#0.OnPressed\nwait 0.5\nscreen\npress ShopItemInfoPopup.OnBuyPressed\nwait 1\nscreen\n" + OpenChest
			+ "press GachaPopup.OnClosePressed\nwait 0.5\nscreen\nquit\n", 120, "--data", data);
		// The chest's info after the gold pack's (which hides the drop rates) shows the chest's rates
		Assert.Contains("text ShopItemInfoPopup/dropRate/tip/dropRate0: 60%\n[screen] text ShopItemInfoPopup/dropRate/tip/dropRate1: 30%", Screen(output, 3));
		Assert.Contains("text GachaStage/txtRemainging: Tap to open", Screen(output, 2));
		string results = Screen(output, 1);
		Assert.StartsWith("2.Lobby\n[screen] popups: GachaPopup\n", results);
		// "#,0" adds the thousands separator that the top bar shows. 100 gems less the 30-gem
		// chest leaves 70.
		Assert.Contains("text UITopGold/userGold: " + (1045 + Reward(results, "Gold")).ToString("#,0") + "\n[screen] text UITopGem/userGem: " + (70 + Reward(results, "Gem")), Screen(output));
	}

	// A stage from the lobby left once engaged (the tutorial's steps played) costs its heart; the refill buys it back for 20 gems.
	[Fact]
	public void LifeRefillBuysTheHeartsBack()
	{
		string output = HostRun.Run("wait 5\npress UIController.OnPausePressed\npress PausePopup.OnQuitPressed\nwait 3\npress LobbyStage.OnPvEPressed\nwait 1\n"
			+ "press SelectPvEPopup.OnBattlePressed\nwait 5\n" + string.Concat(Enumerable.Repeat("press FTUEStep.OnContinued\nwait 1\n", 25))
			+ "press UIController.OnPausePressed\nwait 1\npress PausePopup.OnQuitPressed\nwait 8\npress ResultPvEPopup.OnLobbyPressed\nwait 8\n"
			+ "press LobbyStage.OnGetMorePressed\nwait 0.5\nscreen\npress LifeRefillPopup.OnBuyPressed\nwait 1.5\nscreen\nquit\n", 240);
		// One heart is spent from the 5, leaving 4.
		Assert.Contains("text LobbyStage/lifeStatus: 4", Screen(output, 1));
		Assert.Contains("text LifeRefillPopup/Popup/Buy/lifeStatus: Next life in 24m ", Screen(output, 1));
		Assert.Contains("text LifeRefillPopup/Popup/Buy/BuyButton/buyText: 20<sprite name=gem>", Screen(output, 1));
		Assert.Contains("text LobbyStage/lifeStatus: 5\n[screen] text LobbyStage/remainingTime: MAX", Screen(output));
		// The refill's 20 gems use up all 20 held.
		Assert.Contains("text UITopGem/userGem: 0", Screen(output));
		Assert.DoesNotContain("LifeRefillPopup/Popup/Buy", Screen(output));
	}
}
