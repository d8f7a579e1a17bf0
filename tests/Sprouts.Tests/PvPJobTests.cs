using System;
using System.IO;
using System.Linq;
using Xunit;

// PvP duels. The qualifying rounds are passed by the game's own test tool (PvPTools in the lobby: USER_FINISH_PVP_STAGE won,
// five times), a chest slot is freed by opening a qualifying chest with gems, then the lobby's battle button opens JoinPopup.
public class PvPJobTests
{
	/// <summary>
	/// Shared with RoomJobTests, so changing these steps changes the starting account of both
	/// tests.
	/// </summary>
	internal const string Qualified = LobbyTests.ToLobby + "press PvPTools.OnResultPvP\nwait 1\npress PvPTools.OnResultPvP\nwait 1\npress PvPTools.OnResultPvP\nwait 1\n"
		+ "press PvPTools.OnResultPvP\nwait 1\npress PvPTools.OnResultPvP\nwait 2\npress UIGachaButton.OnGachaPressed\npress ChestInfoPopup.OnOpenPressed\nwait 3\n";

	/// <summary>
	/// Forty hint-and-swap rounds of 0.6 + 1.4 seconds fill about 80 seconds of play; the further
	/// 20 seconds let the clock run out before the result is printed.
	/// </summary>
	static readonly string Duel = "press LobbyStage.OnBattlePressed\nwait 14\nscreen\n"
		+ string.Concat(Enumerable.Repeat("press PlayStage.TestCheckHint\nwait 0.6\npress PlayStage.hintAction.DoSwap\nwait 1.4\n", 40))
		+ "wait 20\nscreen\npress ResultWinPopup.OnLobbyPressed\nwait 10\nscreen\n";

	/// <summary>
	/// This throws if the run printed no screen at all, because LastIndexOf gives -1.
	/// </summary>
	static string Last(string output) { return output.Substring(output.LastIndexOf("[screen] scene:")); }

	// Online against the PvP server's AI (charId 999) to the end of the clock; the result shows the medals,
	// USER_FINISH_PVP_STAGE keeps them and the tier, and a win's chest comes to a slot by USER_ADD_PVP_CHEST back in the lobby.
	[Fact]
	public void DuelOnlineAgainstTheServersAI()
	{
		// A new data folder per run, so the account file holds only this test's account.
		string data = Path.Combine(Path.GetTempPath(), "sprouts-test-" + Guid.NewGuid().ToString("N"));
		string output = HostRun.Run(Qualified + Duel + "quit\n", 400, "--data", data);
		string account = File.ReadAllText(Path.Combine(data, "api-server.json"));
		Assert.Contains("has signed in successfully", output);
		Assert.Contains("[screen] text UIController/enemyName: ", output);
		Assert.Contains("[screen] popups: ResultWinPopup", output);
		// A win shows a positive count. Zero or less is read as a loss.
		int medals = int.Parse(output.Split("[screen] text ResultWinPopup/medalText: ")[1].Split('\n')[0].Trim());
		bool won = medals > 0;
		// The five qualifying wins come first, so a win makes 6 wins and 0 losses, and a loss
		// makes 5 and 1.
		Assert.Contains(won ? "\"wins\":6,\"losses\":0" : "\"wins\":5,\"losses\":1", account);
		// Taken to be 50 medals after qualifying. For example, a win worth 30 gives 80.
		Assert.Contains("\"medals\":" + (50 + medals) + ",", account);
		Assert.Contains("\"tierName\":\"pvp_tier_1\"", account);
		string lobby = Last(output);
		Assert.Contains("[screen] scene: 2.Lobby", lobby);
		Assert.Contains("[screen] text UITopMedal/userMedal: " + (50 + medals), lobby);
		if (won) Assert.Contains("\"pendingChest\":null", account);
	}

	// With the servers down the duel is still played, against a local AI, to its result.
	[Fact]
	public void DuelWithTheServersDownIsPlayedAgainstALocalAI()
	{
		string data = Path.Combine(Path.GetTempPath(), "sprouts-test-" + Guid.NewGuid().ToString("N"));
		// The first run qualifies the account in the shared folder. The second run starts from
		// that folder with the servers down.
		HostRun.Run(Qualified + "quit\n", 200, "--data", data);
		string output = HostRun.Run("wait 6\npress GreetingPopup.OnClosePressed\n" + Duel + "quit\n", 400, "--data", data, "--no-servers");
		Assert.DoesNotContain("has signed in successfully", output);
		Assert.Contains("[screen] text UIController/enemyName: ", output);
		Assert.Contains("[screen] popups: ResultWinPopup", output);
		Assert.Contains("[screen] scene: 2.Lobby", Last(output));
	}
}
