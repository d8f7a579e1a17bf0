using System.Linq;
using System.Threading.Tasks;
using Xunit;

// Two players: two hosts on the same stand-ins (the second shares the first one's ports), qualified alike (equal medals, the
// same "map"), press battle together and are paired in one room by the PvP server.
public class RoomJobTests
{
	static readonly string Moves = MatchTests.Moves(3);

	// Each sees the other's name; A's moves reach B (OpponentStage's move count from the relayed GC_PLAYER_STATE_NOTI).
	// Both runs end together, after both screens: whichever holds the servers keeps them up for the other.
	[Fact]
	public void TwoPlayersMeetAndSeeTheOthersMovesAndEmote()
	{
		// Both hosts are given the same two free ports, so they share one API and one PvP server.
		string api = World.FreePort().ToString(), pvp = World.FreePort().ToString(), battle = PvPJobTests.Qualified + "press LobbyStage.OnBattlePressed\nwait 14\n";
		var a = Task.Run(() => HostRun.Run(battle + Moves + "wait 1\nscreen\nwait 2\npress UIController.OnChatPressed\nwait 0.3\npress ChatPopup.OnChatPressed 4\nwait 6\nquit\n", 200, "--api-port", api, "--pvp-port", pvp));
		// B prints eight screens 0.5 seconds apart after its wait, spanning the time A's moves and
		// emote arrive.
		var b = Task.Run(() => HostRun.Run(battle + "wait 23\n" + string.Concat(Enumerable.Repeat("screen\nwait 0.5\n", 8)) + "wait 3\nquit\n", 200, "--api-port", api, "--pvp-port", pvp));
		// This blocks until both runs end. Neither run may quit before the other needs the
		// servers.
		string outA = a.Result, outB = b.Result;
		string nameA = outA.Split("[screen] text UIController/myName: ")[1].Split('\n')[0], nameB = outB.Split("[screen] text UIController/myName: ")[1].Split('\n')[0];
		Assert.NotEqual(nameA, nameB);
		Assert.Contains("[screen] text UIController/enemyName: " + nameB, outA);
		Assert.Contains("[screen] text UIController/enemyName: " + nameA, outB);
		// B makes no moves, so its own counter keeps its starting value.
		Assert.Contains("[screen] text UIController/pvpLocalMoveText: 30\n", outB);
		Assert.Contains("[screen] text UIController/pvpOppMoveText: 2", outB);
		// Both get the same start board, so each of A's three hinted swaps (each sent once its matches are done) is
		// replayed on B's OpponentStage as a match, as on A's own board: a replayed swap that matches runs B's destroy loop to its end
		// at least once (more where its matches clear adjacent tiles or set off a power gem, which start another run); one that doesn't
		// is swapped back and runs none
		Assert.Equal(4, outA.Split("SendPlayerState ").Length);
		// At least three destroy-loop runs give at least 4 parts.
		Assert.True(outB.Split("No More GetMatches or Destroy on bottom").Length >= 4);
		// A's emote, sent as CG_GAME_CHAT_REQ and relayed, shows on B's side (ChatPopup.Recv)
		Assert.Contains("[screen] text ChatPopup/Recv/Text: Hello there!", outB);
	}
}
