using Xunit;

public class LobbyTests
{
	// From a fresh start to the lobby by the game's own entries: the tutorial's pause and quit lead to the lobby, where the
	// settings' "complete PvE FTUE" passes the first stages and logs in again, which lands in the lobby at stage 20, the last, with
	// the first step of the stage-20 tutorial (the duel's) where the greeting would be.
	public const string ToLobby = "wait 5\npress UIController.OnPausePressed\npress PausePopup.OnQuitPressed\nwait 3\n"
		+ "press LobbyStage.OnSettingPressed\npress SettingPopup.OnCompletePvEFTUEPressed\nwait 8\n";

	// The top bar, the chest slots, the hearts with their timer, the greeting (at stage 20 the tutorial's step) and the team.
	[Fact]
	public void LobbyShowsTopBarHeartsGreetingAndTeam()
	{
		string output = HostRun.Run(ToLobby + "screen\nquit\n");
		// Only the last screen dump is checked; earlier dumps could hold the same texts.
		string screen = output.Substring(output.LastIndexOf("[screen] scene:"));
		Assert.Contains("[screen] scene: 2.Lobby", screen);
		Assert.Contains("[screen] text FTUEPopup/Part20/Step1/Chat: FTUE_LOBBY_20_1", screen);
		// A fresh account's values once it reaches the lobby this way.
		foreach (string text in new[] { "userName: Sprout1001", "userLevel: 1", "expText: 0/20", "userGold: 545", "userGem: 20", "userMedal: 0",
			"lifeStatus: 5", "remainingTime: MAX", "nextPvEStage: Coming soon" })
			Assert.Contains("[screen] text LobbyStage/" + text, screen);
		Assert.Contains("[screen] text UIMyTeam/myTeams0/title: Llama", screen);
		Assert.Contains("[screen] text UIMyTeam/myTeams2/title: Axolotl", screen);
	}
}
