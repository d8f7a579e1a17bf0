/*
 * Plays small hand-built boards on PlayStage and checks matching, falling, swapping, obstacles and
 * power gems. Build loads a fresh Board scene, seeds the refill and calls PlayStage's private
 * GenerateBoard with one gem per digit. The test then triggers FindMatches or a swap, and Settle
 * runs the player loop until nothing is matching, being destroyed or dropping. Boards are written
 * row by row, and GetNode(i, j) is row i, column j.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using Xunit;

/// <summary>
/// Boards set static state (Node.MAX_ROW, Node.MAX_COL, PlayStage.RNG), so these tests must not run
/// in parallel.
/// </summary>
[CollectionDefinition("Board rules", DisableParallelization = true)]
public class BoardRulesCollection { }

// The board rules the match rests on, played on PlayStage's own board and driven by the engine's player loop:
// matches found and destroyed, swaps, obstacles and power gems. A digit is a gem: ItemDef.Get(digit).
[Collection("Board rules")]
public class BoardRulesTests : IDisposable
{
	// The match scene: the stage and the scene singletons the board calls on; the prefabs as the host's scene table gives them.
	const string Scenes = "{\"scenes\":{\"Empty\":[],\"Board\":[{\"name\":\"PlayStage\",\"components\":[{\"type\":\"PlayStage\","
		+ "\"fields\":{\"ovenTouchItem\":null,\"touchedItem\":null,\"swappedItem\":null}}]},{\"name\":\"Scene\",\"components\":["
		+ "{\"type\":\"PowerUpController\",\"fields\":{\"powerUpItems\":[{\"useItem\":null},{\"useItem\":null},{\"useItem\":null}]}},"
		+ "{\"type\":\"UIController\"},{\"type\":\"SproutObjectPool\"},{\"type\":\"GemAnimCurves\"}]}]},\"prefabs\":";
	PlayStage _stage;

	public BoardRulesTests()
	{
		using JsonDocument host = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "scenes.json")));
		// Scenes ends partway through the JSON object; the host's prefabs and a closing brace
		// complete it.
		World.Setup(Scenes + host.RootElement.GetProperty("prefabs").GetRawText() + "}");
		AccountManager account = AccountManager.Instance;     // the player the match counts quests for (QuestManager)
	}

	public void Dispose()
	{
		// Loading Empty removes the Board scene before the next test.
		Player.LoadScene("Empty");
		Player.RunFrame();
	}

	[Fact]
	public void Matches_AreLinesOfThreeOrMore_InARowOrAColumn()
	{
		// Each row is the one above shifted by one, so no three equal digits line up anywhere.
		Build("01201",
		      "12012",
		      "20120",
		      "01201",
		      "12012");
		Assert.Empty(_stage.GetMatches());

		Build("00012",
		      "12021",
		      "20101",
		      "01201",
		      "12020");
		// Row 0 has 000 at columns 0 to 2, (2,4) is in a column of three 1s in rows 1 to 3, and
		// (1,2) has just one equal neighbour; the two lines make 6.
		Assert.Equal(3, _stage.GetNode(0, 1).FindMatches().Count);
		Assert.Empty(_stage.GetNode(0, 1).FindMatches(FIND_DIRECTION.COLUMN));
		Assert.Equal(3, _stage.GetNode(2, 4).FindMatches().Count);
		Assert.Empty(_stage.GetNode(1, 2).FindMatches());
		Assert.Equal(6, _stage.GetMatches().Count);
	}

	[Fact]
	public void MatchedGems_AreDestroyed_AndTheGemsAboveFallIntoTheGap()
	{
		Build("01201",
		      "12012",
		      "00020",
		      "01201",
		      "12012");
		// Row 2's 000 is the match; the itemNos of the gems above are noted so they can be
		// followed down.
		int[] above = Enumerable.Range(0, 3).Select(j => _stage.GetNode(1, j).item.itemNo).ToArray();
		int[] top = Enumerable.Range(0, 3).Select(j => _stage.GetNode(0, j).item.itemNo).ToArray();

		_stage.FindMatches();
		Settle();

		for (int j = 0; j < 3; j++)
		{
			Assert.Equal(above[j], _stage.GetNode(2, j).item.itemNo);
			Assert.Equal(top[j], _stage.GetNode(1, j).item.itemNo);
			// Row 0 is refilled with normal gems.
			Assert.True(ItemDef.IsNormal(_stage.GetNode(0, j).item.type));
		}
		Assert.Empty(_stage.GetMatches());
	}

	[Fact]
	public void Swaps_ThatMatch_Stay_AndThoseThatDoNot_GoBack()
	{
		Build("01201",
		      "12012",
		      "20120",
		      "01201",
		      "12012");
		// Swapping (0,0) right gives 10201 on row 0 and no line of three anywhere, so both gems
		// return.
		int a = No(0, 0), b = No(0, 1);
		_stage.OnDoSwapItem(0, 0, SWAP_DIRECTION.RIGHT);
		Settle();
		Assert.Equal(a, No(0, 0));
		Assert.Equal(b, No(0, 1));

		Build("01201",
		      "12112",
		      "22020",
		      "01201",
		      "12012");
		// Swapping (2,2) right makes row 2 read 22200: the 2 taken from (2,3) completes the match
		// and is destroyed, while the moved 0 stays at (2,3).
		int moved = No(2, 2), right = No(2, 3);
		_stage.OnDoSwapItem(2, 2, SWAP_DIRECTION.RIGHT);
		Settle();
		Assert.DoesNotContain(right, AllNos());
		Assert.Equal(moved, No(2, 3));
		Assert.Empty(_stage.GetMatches());
	}

	[Fact]
	public void Obstacles_BreakLines_CannotBeSwapped_AndAMatchBesideAFreezeThawsIt()
	{
		Build("01201",
		      "12012",
		      "00020",
		      "01201",
		      "12012");
		// The boulder splits row 2's 000, so nothing matches.
		_stage.GetNode(2, 1).ChangeToObstacle(ITEM_TYPE.OBSTACLE_BOULDER);
		Assert.Equal(ITEM_TYPE.OBSTACLE_BOULDER, _stage.GetNode(2, 1).item.type);
		Assert.False(_stage.GetNode(2, 1).item.Swappable());
		Assert.Empty(_stage.GetMatches());

		Build("01201",
		      "12012",
		      "00020",
		      "21201",
		      "12012");
		// The freeze sits just below the middle of row 2's match; the same Item object is checked
		// afterwards.
		_stage.GetNode(3, 1).ChangeToObstacle(ITEM_TYPE.OBSTACLE_FREEZE1);
		Item frozen = _stage.GetNode(3, 1).item;
		Assert.Equal(ITEM_TYPE.OBSTACLE_FREEZE1, frozen.type);
		Assert.False(frozen.Swappable());

		_stage.FindMatches();
		Settle();
		Assert.True(ItemDef.IsNormal(frozen.type));
		Assert.Null(frozen.obstacle);
	}

	[Fact]
	public void PowerGems_FourMakeASweep_FiveARainbow_AnLABomb_AndASweepClearsItsColumn()
	{
		Build("01201",
		      "12012",
		      "00002",
		      "01201",
		      "12012");
		_stage.FindMatches();
		Settle();
		// Four in a row (0000 on row 2) leaves a column sweep.
		Assert.Contains(ITEM_TYPE.GEM_WIND_COL, AllTypes());

		Build("01201",
		      "12012",
		      "00000",
		      "01201",
		      "12012");
		_stage.FindMatches();
		Settle();
		Assert.Contains(ITEM_TYPE.GEM_RAINBOW, AllTypes());

		// Column 0, rows 0 to 2, and row 2, columns 0 to 2, share (2,0), making an L of five 0s.
		Build("01201",
		      "02012",
		      "00020",
		      "11201",
		      "22012");
		_stage.FindMatches();
		Settle();
		Assert.Contains(ITEM_TYPE.GEM_WIND_BOMB, AllTypes());

		Build("01201",
		      "12012",
		      "00020",
		      "21201",
		      "12012");
		// The sweep is part of row 2's 000, so destroying it clears column 0, and none of that
		// column's five original gems survive.
		_stage.GetNode(2, 0).ChangeToSpecial(ITEM_TYPE.GEM_WIND_COL, 0);
		int[] column = Enumerable.Range(0, 5).Select(i => No(i, 0)).ToArray();
		_stage.FindMatches();
		Settle();
		Assert.Empty(column.Intersect(AllNos()));
	}

	// Builds the board as the match start does: a new stage, PlayStage.GenerateBoard with the start packet's gems on the board file's tiles.
	void Build(params string[] rows)
	{
		Player.LoadScene("Board");
		Player.RunFrame();
		_stage = PlayStage.Instance;
		typeof(PlayStage).GetField("_localChar", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_stage, new SproutCharacter());
		// A fixed seed makes the refills the same on every run.
		PlayStage.RNG = RandomUtil.CreateRNG(7);
		PowerUpController.Instance.Init(new List<UserCreature>());

		// The sizes are static and come from the rows, so every row must be the same length.
		Node.MAX_ROW = rows.Length;
		Node.MAX_COL = rows[0].Length;
		List<TILE_TYPE> tiles = LevelLoader.Instance.tileLayerData;
		tiles.Clear();
		List<ITEM_TYPE> gems = new List<ITEM_TYPE>();
		// Rows are joined in order, so the gem list runs row by row, with one light tile for each
		// gem.
		foreach (char c in string.Concat(rows))
		{
			tiles.Add(TILE_TYPE.LIGHT_TILE);
			gems.Add(ItemDef.Get(c - '0'));
		}
		typeof(PlayStage).GetMethod("GenerateBoard", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_stage, new object[] { gems });
		for (int o = 0; o < gems.Count; o++)
		{
			_stage.GetNode(o).item.PlayBounce();      // the countdown shows the gems (RunCountdown2)
		}
		_stage.state = GAME_STATE.WAITING_USER_SWAP;
		Player.RunFrame();
	}

	// Runs the player loop until the board is still again.
	void Settle()
	{
		// There is always one 0.1 s step, then up to 100 more while any counter is above zero, so
		// at most 10.1 s of play; a board still matching after that fails the assert.
		Player.Run(0.1f);
		for (int k = 0; k < 100 && (_stage.matching > 0 || _stage.destroyingItems > 0 || _stage.droppingItems > 0); k++)
		{
			Player.Run(0.1f);
		}
		Assert.Equal(0, _stage.matching);
	}

	int No(int i, int j)
	{
		return _stage.GetNode(i, j).item.itemNo;
	}

	IEnumerable<int> AllNos()
	{
		return Enumerable.Range(0, Node.MAX_ROW * Node.MAX_COL).Select(o => _stage.GetNode(o).item.itemNo);
	}

	IEnumerable<ITEM_TYPE> AllTypes()
	{
		return Enumerable.Range(0, Node.MAX_ROW * Node.MAX_COL).Select(o => _stage.GetNode(o).item.type);
	}
}
