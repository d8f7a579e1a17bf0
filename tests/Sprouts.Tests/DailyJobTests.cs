using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class DailyJobTests
{
	// The lobby with the greeting closed.
	const string Lobby = LobbyTests.ToLobby + "press GreetingPopup.OnClosePressed\nwait 0.5\n";

	// The screens a run printed, in order.
	static string[] Screens(string output) { return output.Split("[screen] scene: ").Skip(1).ToArray(); }

	/// <summary>
	/// Reads "label: 1,234" as 1234, with the thousands commas removed.
	/// </summary>
	static int Number(string screen, string text) { return int.Parse(Regex.Match(screen, Regex.Escape(text) + @": ([\d,]+)").Groups[1].Value.Replace(",", "")); }

	// The star chest, opened and its gacha tapped through to the end (a new creature's popup closed on the way).
	static string StarChest()
	{
		// Eight taps take the chest through its rewards, each closing a new creature's popup in
		// case one showed.
		return "press UITopStar.OnGachaPressed\nwait 1.5\n" + string.Concat(Enumerable.Repeat(
			"press GachaStage.chestButton.OnMouseUp\nwait 1.5\npress NewCreaturePopup.OnClosePressed\n", 8)) + "press GachaPopup.OnClosePressed\nwait 1\n";
	}

	// The daily spin: on a desktop the video ad counts as watched at once, USER_SET_DAILY_SPIN turns the
	// wheel and its prize (gold, gems or a chest to open) is credited; closing with one spin left asks first; then the timer.
	[Fact]
	public void DailySpinCreditsTheWheelsPrize()
	{
		string[] s = Screens(HostRun.Run(Lobby + "press LobbyStage.OnDailySpinPressed\nwait 0.5\nscreen\npress DailySpinPopup.OnStartPressed\nwait 12\nscreen\n"
			+ "press DailySpinPopup.OnClosePressed\nscreen\npress ConfirmPopup.OnCancelPressed\nwait 0.5\nscreen\nquit\n"));
		Assert.Contains("popups: DailySpinPopup\n", s[0]);
		Assert.Contains("DailySpinPopup/msg: Watch a video to spin the wheel!", s[0]);
		// A fresh account starts with two spins.
		Assert.Contains("LobbyStage/dailySpinText: Spin x2", s[0]);
		Assert.Contains("DailySpinPopup/msg: Come back later for one more spin!", s[1]);
		int gold = Number(s[1], "UITopGold/userGold") - Number(s[0], "UITopGold/userGold"), gems = Number(s[1], "UITopGem/userGem") - Number(s[0], "UITopGem/userGem");
		// Exactly one prize: gold from the list with no gems, gems from the list with no gold, or
		// no currency and a chest waiting to be opened.
		Assert.True(new[] { 100, 200, 300, 500 }.Contains(gold) && gems == 0 || gold == 0 && new[] { 5, 10 }.Contains(gems)
			|| gold == 0 && gems == 0 && s[1].Contains("GachaStage/txtRemainging: Tap to open"), s[1]);
		// Closing with one spin left asks first; cancelling then closes the spin popup.
		Assert.Contains("ConfirmPopup/msg: You will miss today's spin. Are you sure?", s[2]);
		Assert.Contains("popups: \n", s[3]);
		// Right after a spin the timer reads under ten minutes.
		Assert.Matches(@"LobbyStage/dailySpinText: 9 m \d\d s", s[3]);
	}

	// A chest left before its last reward, then a spin: the wheel's gold is credited and no chest opens.
	// With the server's draws seeded, the wheel stops on 300 gold.
	[Fact]
	public void DailySpinAfterAChestLeftEarlyCreditsItsGold()
	{
		string[] s = Screens(HostRun.Run(new Dictionary<string, string> { { "SPROUTS_API_SEED", "1" } }, Lobby + "press UITopStar.OnGachaPressed\nwait 1.5\n"
			+ "press GachaStage.chestButton.OnMouseUp\nwait 1.5\npress GachaPopup.OnClosePressed\nwait 1\npress LobbyStage.OnDailySpinPressed\nwait 0.5\nscreen\n"
			+ "press DailySpinPopup.OnStartPressed\nwait 12\nscreen\nquit\n"));
		// One tap, then close: the chest still has rewards left.
		Assert.Contains("GachaStage/txtRemainging: x3 rewards left", s[0]);
		Assert.Equal(300, Number(s[1], "UITopGold/userGold") - Number(s[0], "UITopGold/userGold"));
		Assert.DoesNotContain("GachaStage/txtRemainging: Tap to open", s[1]);
	}

	// The daily quests: the list; "Open 2 chests" (quest 114, counted by QuestManager.Complete when the lobby's
	// star chest opens) can't be claimed until done, then USER_SET_DAILY_QUEST_CLAIM pays its gems and leaves an empty slot
	// with the time to the next quest; forfeiting asks in ConfirmPopup, then USER_SET_DAILY_QUEST_FORFEIT drops the quest.
	// The server's draws are seeded so that the new account's quests are Treasure Hunter (114), Water Team and Shopper.
	[Fact]
	public void DailyQuestsClaimAndForfeit()
	{
		// 180 s, since two chests take longer than the default.
		string output = HostRun.Run(new Dictionary<string, string> { { "SPROUTS_API_SEED", "2" } }, Lobby + "screen\npress UIQuestItem.OnClaimPressed\n"
			+ StarChest() + StarChest() + "screen\npress UIQuestItem.OnClaimPressed\nwait 5\nscreen\npress UIQuestItem.OnForfeitPressed\nwait 0.5\nscreen\n"
			+ "press ConfirmPopup.OnCancelPressed\nwait 2\nscreen\nquit\n", 180);
		string[] s = Screens(output);
		foreach (string text in new[] { "questList0/goActive/title: Treasure Hunter", "questList0/goActive/status: 0/2", "questList1/goActive/title: Water Team",
			"questList2/goActive/title: Shopper" })
			Assert.Contains("UIQuests/" + text, s[0]);
		// After two chests the quest reads Collect instead of a count.
		Assert.Contains("UIQuests/questList0/goActive/status: Collect", s[1]);
		// Only one claim (cmd 35) for account 1001 is sent: the press made before the quest was
		// done sent none.
		Assert.Single(Regex.Matches(output, Regex.Escape("{\"cmd\":35, \"info\":[1001,")));
		// The quest pays 5 gems.
		Assert.Equal(Number(s[1], "UITopGem/userGem") + 5, Number(s[2], "UITopGem/userGem"));
		Assert.DoesNotContain("Treasure Hunter", s[2]);
		// The claimed slot is left empty at the end of the list, with 3 h 50-59 m to the next
		// quest.
		Assert.Matches(@"UIQuests/questList2/goEmpty/remainTime: 3 h 5\d m", s[2]);
		Assert.Contains("ConfirmPopup/title: Forfeit this quest?", s[3]);
		// The cancel button is labelled Forfeit, so OnCancelPressed is the forfeit.
		Assert.Contains("ConfirmPopup/cancel: Forfeit", s[3]);
		Assert.Matches(@"ConfirmPopup/msg: A new quest arrives in 3 h 5\d m\.", s[3]);
		Assert.Contains("{\"cmd\":36, \"info\":[1001,", output);
		Assert.DoesNotContain("Water Team", s[4]);
		// The quests after the forfeited one move up a slot.
		Assert.Contains("UIQuests/questList0/goActive/title: Shopper", s[4]);
		Assert.Matches(@"UIQuests/questList1/goEmpty/remainTime: 3 h 5\d m", s[4]);
	}

	// The app review opens the store's address; a duel's start loads an interstitial ad (PlayManager.SetMode).
	// (The rewarded video, watched at once on a desktop, is the daily spin's: DailySpinCreditsTheWheelsPrize.)
	[Fact]
	public void AppReviewOpensTheStoreAndADuelLoadsAnAd()
	{
		string output = HostRun.Run(Lobby + "press LobbyStage.OnSettingPressed\npress SettingPopup.OnAppReviewPressed\nwait 1\nscreen\n"
			+ "press AppReviewPopup.OnReviewPressed\nscreen\npress AppReviewPopup.OnClosePressed\npress LobbyStage.OnBattlePressed\nwait 4\nscreen\nquit\n");
		string[] s = Screens(output);
		Assert.Contains("popups: AppReviewPopup\n", s[0]);
		Assert.Contains("AppReviewPopup/desc: Enjoying Sprouts? Please rate us!", s[0]);
		Assert.Contains("OpenURL market://details?id=com.belsalin.sprouts", output);
		Assert.Contains("AppReviewPopup/desc: Thank you for your rating!", s[1]);
		// The third screen, taken after the battle press, is already in the match.
		Assert.StartsWith("3.Play", s[2]);
		Assert.Contains("IronSource.loadInterstitial", output);
	}
}
