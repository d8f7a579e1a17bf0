using System;
using System.IO;
using System.Linq;
using Xunit;

// The match ("3.Play"). The player closes each tutorial step as it shows, and swaps the gems the game's own hint gives
// (PlayStage.TestCheckHint asks for it, PlayStage.hintAction.DoSwap plays it); the server's account is read from its file.
public class MatchTests
{
	static readonly string Steps = Repeat("press FTUEStep.OnContinued\nwait 1\n", 25);
	const string QuitTutorial = "wait 5\npress UIController.OnPausePressed\npress PausePopup.OnQuitPressed\nwait 3\n";
	const string StartStage = "press LobbyStage.OnPvEPressed\nwait 1\npress SelectPvEPopup.OnBattlePressed\nwait 5\n";

	static string Repeat(string s, int n) { return string.Concat(Enumerable.Repeat(s, n)); }

	// Each swap 3 s after the hint is asked for and 7 s after the last, so that the game's own hint is ready before it.
	internal static string Moves(int n) { return Repeat("press PlayStage.TestCheckHint\nwait 3\npress PlayStage.hintAction.DoSwap\nwait 4\n", n); }

	static string Play(string script, out string account)
	{
		string data = Path.Combine(Path.GetTempPath(), "sprouts-test-" + Guid.NewGuid().ToString("N"));
		// 400 s, because a match takes minutes.
		string output = HostRun.Run(script + "quit\n", 400, "--data", data);
		account = File.ReadAllText(Path.Combine(data, "api-server.json"));
		return output;
	}

	static string Last(string output) { return output.Substring(output.LastIndexOf("[screen] scene:")); }

	// A new account plays PvE stage 1 as the tutorial and wins it; the result is sent, then the lobby's name
	// step (the player types a name, USER_CHANGE_NAME) and the lobby with the new name follow.
	[Fact]
	public void TutorialIsWonAndLeadsToTheLobby()
	{
		string output = Play("wait 6\nscreen\n" + Steps + Moves(15) + "wait 25\nscreen\npress ResultPvEPopup.OnNextPressed\nwait 8\nscreen\n"
			+ "press FTUEChangeName.inputAccount.set_text Sprig\npress FTUEStep.OnSetPlayerNamePressed\nwait 2\nscreen\n", out string account);
		Assert.Contains("[screen] text FTUEPopup/Part1/Step1/Chat: FTUE_MATCH_1_1", output);
		Assert.Contains("[screen] popups: ResultPvEPopup", output);
		Assert.Contains("[screen] text ResultPvEPopup/Popup/WinStage/WinText: Stage clear!", output);
		Assert.Contains("\"pveStage\":1,", account);
		// Back in the lobby the stage's star flies to the top bar before the name step
		Assert.Contains("[screen] text UITopStar/gachaRemain: 1/10", output.Split("> press FTUEChangeName")[0]);
		Assert.Contains("\"name\":\"Sprig\"", account);
		Assert.Contains("[screen] text FTUEPopup/Part1/Step1/Chat: FTUE_LOBBY_1_1_1", output);
		string lobby = Last(output);
		Assert.Contains("[screen] text LobbyStage/userName: Sprig", lobby);
		Assert.DoesNotContain("FTUEPopup/Part1/Step1", lobby);
		Assert.Contains("[screen] scene: 2.Lobby", lobby);
		Assert.Contains("[screen] text LobbyStage/nextPvEStage: Stage 2", lobby);
		Assert.Contains("[screen] text LobbyStage/userGold: 225", lobby);
	}

	// A stage started from the lobby spends a heart; quitting it once engaged loses it, and the loss is sent.
	[Fact]
	public void StageFromTheLobbyIsLostAndTheResultSent()
	{
		string output = Play(QuitTutorial + StartStage + Steps + "press UIController.OnPausePressed\nwait 1\nscreen\npress PausePopup.OnQuitPressed\n"
			+ "wait 8\nscreen\npress ResultPvEPopup.OnLobbyPressed\nwait 8\nscreen\n", out string account);
		Assert.Contains("[screen] text PausePopup/msg: You will lose a life.", output);
		Assert.Contains("[screen] popups: ResultPvEPopup", output);
		// One heart spent of five, and not given back.
		Assert.Contains("\"hearts\":4,", account);
		Assert.Contains("\"pveStarted\":false,", account);
		Assert.Contains("[screen] text LobbyStage/lifeStatus: 4", Last(output));
	}

	// With no hearts left (the account the server kept is given none, the next due in 25 minutes) the stage
	// isn't started: the server refuses it (-2014) and LifeRefillPopup comes instead, with the time to the next heart.
	[Fact]
	public void NoHeartsBringsTheLifeRefillInstead()
	{
		string data = HostRun.LobbyAccount(account =>
		{
			account["hearts"] = 0;
			// The clock starts now and the next heart is due in 25 minutes, so the popup reads 24m
			// and some seconds.
			account["heartTime"] = DateTime.UtcNow;
		});
		string output = HostRun.Run("wait 8\npress GreetingPopup.OnClosePressed\n" + StartStage + "screen\nquit\n", 120, "--data", data);
		string lobby = Last(output);
		Assert.Contains("[screen] scene: 2.Lobby\n[screen] popups: LifeRefillPopup\n", lobby);
		Assert.Contains("[screen] text LobbyStage/lifeStatus: 0\n", lobby);
		Assert.Contains("[screen] text LifeRefillPopup/Popup/Buy/lifeStatus: Next life in 24m ", lobby);
		// The refused stage leaves the server's hearts at 0.
		Assert.Contains("\"hearts\":0,", File.ReadAllText(Path.Combine(data, "api-server.json")));
	}

	// Pausing a stage before the first move and quitting gives the heart back.
	[Fact]
	public void PauseAndQuitRestoresTheHeart()
	{
		string output = Play(QuitTutorial + StartStage + "press UIController.OnPausePressed\npress PausePopup.OnQuitPressed\nwait 8\nscreen\n", out string account);
		// All five hearts, since the quit came before the first move.
		Assert.Contains("\"hearts\":5,", account);
		Assert.Contains("\"pveStarted\":false,", account);
		string lobby = Last(output);
		Assert.Contains("[screen] scene: 2.Lobby", lobby);
		Assert.Contains("[screen] text LobbyStage/lifeStatus: 5", lobby);
	}

	// An account at stage 19 (the server's saved state set so, standing in for stages 11-19) wins stage 20, the second
	// map's last, by play; back in the lobby, the new creature shown, the stage-20 tutorial takes it through its six steps (a tap
	// completes a step's text, the next closes it), the sixth pressing the battle button, into the first qualifying round.
	[Fact]
	public void StageTwentyWonLeadsTheLobbyTutorialIntoTheQualifyRound()
	{
		// Set to 19 so the next stage is 20; the account reaches the lobby by QuitTutorial alone.
		string data = HostRun.LobbyAccount(account => account["pveStage"] = 19, QuitTutorial);
		// Twelve continues for six steps: one completes a step's text, the next closes it.
		string output = HostRun.Run("wait 8\npress GreetingPopup.OnClosePressed\n" + StartStage + Moves(20) + "wait 40\nscreen\npress ResultPvEPopup.OnNextPressed\nwait 12\n"
			+ "press LobbyNewCreaturePopup.OnTabPressed\nwait 1\npress LobbyNewCreaturePopup.OnTabPressed\nwait 3\nscreen\n" + Repeat("press FTUEStep.OnContinued\nwait 1\n", 12)
			+ "wait 14\nscreen\nquit\n", 400, "--data", data);
		string[] screens = output.Split("[screen] scene: ");
		// Counted from the end: the third-to-last screen is the result, the second-to-last the
		// lobby tutorial, the last the match.
		Assert.Contains("[screen] popups: ResultPvEPopup", screens[screens.Length - 3]);
		Assert.Contains("[screen] text ResultPvEPopup/title: Forest 20", screens[screens.Length - 3]);
		Assert.Contains("[screen] text FTUEPopup/Part20/Step1/Chat: FTUE_LOBBY_20_1", screens[screens.Length - 2]);
		Assert.Contains("\"pveStage\":20,", File.ReadAllText(Path.Combine(data, "api-server.json")));
		Assert.StartsWith("3.Play", screens[screens.Length - 1]);
		Assert.Contains("funnel_step=arena_qr1_start", output);
	}

	// An account at stage 9 plays Plains 10, the timed boss duel (about 90 s from its start, some 10 s after the battle button),
	// and makes no move until well past its end (the result shows some 103 s after the button): the boss scores alone and wins at time
	// over; one result, the stage lost and not sent.
	[Fact]
	public void BossStageEndsWithTheResultItsScoresGive()
	{
		string data = HostRun.LobbyAccount(account => account["pveStage"] = 9, QuitTutorial);
		// Waits 115 s, past the result at about 103 s.
		string output = HostRun.Run("wait 8\npress GreetingPopup.OnClosePressed\n" + StartStage + "wait 115\nscreen\nquit\n", 400, "--data", data);
		// Two parts mean the win notice appears exactly once, so there is one result.
		Assert.Equal(2, output.Split("_GC_PLAYER_WIN_NOTI").Length);
		string last = Last(output);
		Assert.Contains("[screen] text ResultPvEPopup/title: Plains 10", last);
		Assert.Contains("[screen] text ResultPvEPopup/Popup/TryAgain/", last);
		// The loss leaves the server's stage at 9.
		Assert.Contains("\"pveStage\":9,", File.ReadAllText(Path.Combine(data, "api-server.json")));
	}

	// A qualifying round is a single play against the scripted AI; the result is shown and sent, and the lobby
	// shows the qualifier progress (wins of 5). The first round is passed by the game's own test tool (PvPTools); the way into it
	// by play is StageTwentyWonLeadsTheLobbyTutorialIntoTheQualifyRound. The moves stop before the duel's end (the last swap some 80 s
	// after the battle press, the duel over at its clock some 102 s after it); nothing is pressed until the result screen.
	[Fact]
	public void QualifyRoundIsPlayedAgainstTheAI()
	{
		// The tool's result comes first; Moves(10) then takes 70 s and stops before the duel's
		// clock runs out.
		string output = Play(LobbyTests.ToLobby + "press PvPTools.OnResultPvP\nwait 3\npress LobbyStage.OnBattlePressed\nwait 14\nscreen\n" + Moves(10)
			+ "wait 50\nscreen\npress ResultWinPopup.OnLobbyPressed\nwait 8\nscreen\n", out string account);
		Assert.Contains("[screen] text UIController/enemyName: ", output);
		Assert.Contains("[screen] popups: ResultWinPopup", output);
		Assert.Contains("[screen] text ResultWinPopup/matchDurationText: Time: ", output);
		// The tool's round counts as a win, so this round either won (2-0) or lost (1-1).
		Assert.Matches("\"wins\":2,\"losses\":0|\"wins\":1,\"losses\":1", account);
		// The lobby's count is checked against the wins the server saved.
		string lobby = Last(output), wins = account.Split("\"wins\":")[1].Split(',')[0];
		Assert.Contains("[screen] scene: 2.Lobby", lobby);
		Assert.Contains("[screen] text LobbyStage/qrStatus: " + wins + "/5\n", lobby);
	}
}
