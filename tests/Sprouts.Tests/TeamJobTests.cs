using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// From the lobby by the game's own entries: the team, creature upgrades, arena tiers and the profile.
public class TeamJobTests
{
	// The lobby at stage 20, its tutorial's first step where the greeting would be. The collection (UICreatureItem#n) lists the
	// owned creatures last-owned first, then the others: Owl (stage 5's and stage 20's reward), Fox (stage 15's), Axolotl, Giraffe,
	// Llama, Mole; the team (UITeamSlot#n) is Llama, Giraffe, Axolotl.
	const string Lobby = LobbyTests.ToLobby + "press GreetingPopup.OnClosePressed\n";

	// The screens a run printed, in order.
	static string[] Screens(string script)
	{
		// Skip(1) drops the output printed before the first screen.
		return HostRun.Run(script + "quit\n", 180).Split("[screen] scene: ").Skip(1).ToArray();
	}

	static string[] All(string screen, string pattern)
	{
		// Returns group 1 of every match, in screen order.
		return Regex.Matches(screen, pattern).Select(m => m.Groups[1].Value).ToArray();
	}

	// A team slot's Swap, then a creature of the collection; a slot's Swap, then another slot; a collection
	// creature's Equip, then a slot. Logging in again shows the team the server kept (USER_SWAP_CREATURE).
	[Fact]
	public void SwapIntoTeamEquipAndSwapInsideTeam()
	{
		string[] s = Screens(Lobby
			+ "press UITeamSlot#0.OnPressed\npress ContextMenuPopup.OnSwapPressed\nscreen\npress UICreatureItem#0.OnPressed\nwait 1\nscreen\n"
			+ "press UITeamSlot#1.OnPressed\npress ContextMenuPopup.OnSwapPressed\npress UITeamSlot#2.OnPressed\nwait 1\nscreen\n"
			+ "press UICreatureItem#4.OnPressed\nscreen\npress ContextMenuPopup.OnSwapPressed\npress UITeamSlot#2.OnPressed\nwait 1\nscreen\n"
			+ "press LobbyStage.OnSettingPressed\npress SettingPopup.OnCompletePvEFTUEPressed\nwait 8\nscreen\n");
		string team = @"UIMyTeam/myTeams\d/title: (\w+)";
		Assert.Contains("popups: SwapModePopup\n", s[0]);
		// Slot 0's Llama is replaced by the collection's first creature, Owl.
		Assert.Equal(new[] { "Owl", "Giraffe", "Axolotl" }, All(s[1], team));
		// Slots 1 and 2 exchange places.
		Assert.Equal(new[] { "Owl", "Axolotl", "Giraffe" }, All(s[2], team));
		// Item #4 is Llama. It is out of the team now, so its menu offers Equip.
		Assert.Contains("ContextMenuPopup/swapText: Equip", s[3]);
		Assert.Equal(new[] { "Owl", "Axolotl", "Llama" }, All(s[4], team));
		// The tutorial entry in the settings makes the game log in again, so s[5] shows the team
		// the server kept.
		Assert.Contains("FTUEPopup/Part20/Step1/Chat: FTUE_LOBBY_20_1\n", s[5]);
		Assert.Equal(new[] { "Owl", "Axolotl", "Llama" }, All(s[5], team));
	}

	// The cards come from the PvE star chest (UITopStar, USER_GACHA_OPEN_PVE: 3-6 cards at random); with each owned
	// creature holding one card, some creature reaches the 2 cards level 2 asks (upgrades.json), so each is tried in its CreaturePopup.
	// Each upgrade shows UpgradePopup and costs 20 gold; the creature is level 2 and the player's xp counts one more.
	[Fact]
	public void UpgradeCreatureWithChestCards()
	{
		string chest = "press UITopStar.OnGachaPressed\nwait 1\n" + string.Concat(Enumerable.Repeat("press UIChest.OnMouseUp\nwait 2\npress NewCreaturePopup.OnClosePressed\n", 9))
			+ "press GachaPopup.OnClosePressed\nwait 1\nscreen\n";
		// All six creatures are tried because the chest's cards are random. Only those with enough
		// cards show UpgradePopup.
		string tries = string.Concat(Enumerable.Range(0, 6).Select(i => "press UICreatureItem#" + i + ".OnUpgradePressed\nwait 0.2\n"
			+ "press CreaturePopup.OnUpgradePressed\nwait 1\nscreen\npress UpgradePopup.OnClosePressed\nwait 2.2\npress CreaturePopup.OnClosePressed\n"));
		string[] s = Screens(Lobby + chest + tries + "screen\n");
		// Gold is read after the chest, since the chest may add gold.
		int gold = int.Parse(All(s[0], @"UITopGold/userGold: (\d+)")[0]), upgrades = s.Count(x => x.Contains("popups: UpgradePopup, CreaturePopup"));
		string last = s[s.Length - 1];
		Assert.True(upgrades >= 1);
		Assert.Contains("UpgradePopup/title: ", s.First(x => x.Contains("popups: UpgradePopup")));
		// For example, 600 gold and 2 upgrades leave 560.
		Assert.Contains("UITopGold/userGold: " + (gold - 20 * upgrades) + "\n", last);
		// Each upgrade adds one xp toward the level's 20.
		Assert.Contains("LobbyStage/expText: " + upgrades + "/20\n", last);
		Assert.Equal(upgrades, All(last, @"UICreatures/tfTexts/level: (2)\n").Length);
	}

	// Short of gold: the account the server kept is given 10 gold, 1 gem and 6 more Owl cards (the game has no way
	// to spend its gold down in a test's time). Level 2 asks 20 gold: CurrencyPopup offers the 10 missing for 1 gem, the exchange
	// (USER_EXCHANGE_DIAMOND_TO_GOLD) and the upgrade follow. Level 3 asks 50 gold for 3 gems, and with none left it is refused.
	[Fact]
	public void UpgradeShortOfGoldExchangesGemsAndIsRefusedWithoutThem()
	{
		// This edits the saved account before a run starts from its data folder.
		string data = HostRun.LobbyAccount(account =>
		{
			account["gold"] = 10;
			account["gems"] = 1;
			// One card held plus 6 more makes 7.
			account["creatures"]["creature_owl"]["count"] = 7;
		});
		// Each pass prints two screens: the exchange offer, and the result of the purchase.
		string upgrade = "press CreaturePopup.OnUpgradePressed\nwait 0.5\nscreen\npress CurrencyPopup.OnBuyPressed\nwait 1\nscreen\n";
		string[] s = HostRun.Run("wait 8\npress GreetingPopup.OnClosePressed\npress UICreatureItem#0.OnUpgradePressed\nwait 0.2\n" + upgrade
			+ "press UpgradePopup.OnClosePressed\nwait 2.2\n" + upgrade + "quit\n", 120, "--data", data).Split("[screen] scene: ").Skip(1).ToArray();
		Assert.Contains("popups: CurrencyPopup, CreaturePopup\n", s[0]);
		Assert.Contains("CurrencyPopup/price: 1<sprite name=gem>\n", s[0]);
		Assert.Contains("popups: UpgradePopup, CreaturePopup\n", s[1]);
		Assert.Contains("CreaturePopup/levelText: 2\n", s[2]);
		// 10 gold plus the 10 exchanged, less the 20 spent, leaves 0. The 1 gem is spent, leaving
		// 0.
		Assert.Contains("UITopGold/userGold: 0\n[screen] text UITopGem/userGem: 0\n", s[2]);
		// Level 3 asks for 50 gold with none held, so the exchange would cost 3 gems.
		Assert.Contains("CurrencyPopup/price: 3<sprite name=gem>\n", s[2]);
		Assert.Contains("popups: WarningPopup, CreaturePopup\n", s[3]);
		Assert.Contains("WarningPopup/msg: Not enough gems.\n", s[3]);
		Assert.Contains("CreaturePopup/levelText: 2\n", s[3]);
	}

	// The arena tiers of PvPData, the highest first, with the medals each needs and its chest bonus; the profile's level and xp.
	[Fact]
	public void ArenaTiersAndProfile()
	{
		string[] s = Screens(Lobby + "press LobbyStage.OnPvPPressed\nwait 0.5\nscreen\npress NewArenaPopup.OnClosePressed\npress LobbyStage.OnProfilePressed\nwait 0.5\nscreen\n");
		Assert.Contains("popups: NewArenaPopup\n", s[0]);
		string item = @"NewArenaPopup/rtContents/ArenaTierItem\(Clone\)/";
		// Highest tier first, as PvPData lists them in the popup.
		Assert.Equal(new[] { "Grove Arena", "Bloom Arena", "Sprout Arena", "Practice Arena" }, All(s[0], item + @"arenaRank: (.+)\n"));
		Assert.Equal(new[] { "300+", "100+", "None", "None" }, All(s[0], item + @"medal: (.+)\n"));
		Assert.Equal(new[] { "+20% chest rewards", "+10% chest rewards", "No bonus", "No bonus" }, All(s[0], item + @"reward: (.+)\n"));
		Assert.Contains("popups: ProfilePopup\n", s[1]);
		foreach (string text in new[] { "level: 1", "exp: 0/20", "chestName: Level Up Chest" })
			Assert.Contains("[screen] text ProfilePopup/" + text + "\n", s[1]);
	}
}
