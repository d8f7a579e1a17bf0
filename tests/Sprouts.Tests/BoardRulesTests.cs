using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[CollectionDefinition("Board rules", DisableParallelization = true)]
public class BoardRulesCollection { }

// The board rules the match rests on, played on PlayStage's own board and driven by the engine's player loop:
// matches found and destroyed, swaps, obstacles and power gems. A digit is a gem: ItemDef.Get(digit).
[Collection("Board rules")]
public class BoardRulesTests : IDisposable
{
	static bool s_prefabs;
	static GameObject s_unset;
	readonly List<GameObject> _roots = new List<GameObject>();
	PlayStage _stage;

	// The match scene: the stage and the scene singletons the board calls on; the prefabs as the game's Resources hold them.
	public BoardRulesTests()
	{
		if (!s_prefabs)
		{
			s_prefabs = true;
			s_unset = new GameObject("unset");
			s_unset.SetActive(false);
			Node node = Prefab<Node>(Configure.NodePrefab(), "board", "hp", "item", "obstacle");
			if (node.tile == null)
			{
				node.tile = new GameObject("tile").AddComponent<Tile>();
				node.tile.transform.SetParent(node.transform);
			}
			foreach (string path in new[] { Configure.Gem(), Configure.PowerGemCol(), Configure.PowerGemRow(), Configure.PowerGemBomb(), Configure.Rainbow(), Configure.Ability() })
			{
				Item item = Prefab<Item>(path, "board", "node", "obstacle");
				item.fxParticles = new ParticleSystem[0];
				item.dropPath = new List<Vector3>();
			}
			Obstacle obstacle = Prefab<Obstacle>(Configure.Obstacle(), "item", "aiItem", "node", "aiNode");
			obstacle.freezeSteps = Steps(obstacle, 4);
			obstacle.cageSteps = Steps(obstacle, 3);
			obstacle.mushroomSteps = Steps(obstacle, 5);
			obstacle.stumpSteps = Steps(obstacle, 3);
		}

		GameObject scene = Root("Scene");
		PowerUpController powerUps = scene.AddComponent<PowerUpController>();
		powerUps.powerUpItems = new PowerUpItem[3];
		for (int i = 0; i < 3; i++)
		{
			powerUps.powerUpItems[i] = Root("slot" + i).AddComponent<PowerUpItem>();
		}
		scene.AddComponent<UIController>();
		scene.AddComponent<SproutObjectPool>();
		scene.AddComponent<GemAnimCurves>();
		Player.RunFrame();

		AccountManager account = AccountManager.Instance;     // the player the match counts quests for (QuestManager)
		PlayStage.RNG = RandomUtil.CreateRNG(7);
		powerUps.Init(new List<UserCreature>());
	}

	public void Dispose()
	{
		if (_stage != null)
		{
			UnityEngine.Object.Destroy(_stage.gameObject);
		}
		foreach (GameObject go in _roots)
		{
			UnityEngine.Object.Destroy(go);
		}
		Player.RunFrame();
	}

	[Fact]
	public void Matches_AreLinesOfThreeOrMore_InARowOrAColumn()
	{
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
		int[] above = Enumerable.Range(0, 3).Select(j => _stage.GetNode(1, j).item.itemNo).ToArray();
		int[] top = Enumerable.Range(0, 3).Select(j => _stage.GetNode(0, j).item.itemNo).ToArray();

		_stage.FindMatches();
		Settle();

		for (int j = 0; j < 3; j++)
		{
			Assert.Equal(above[j], _stage.GetNode(2, j).item.itemNo);
			Assert.Equal(top[j], _stage.GetNode(1, j).item.itemNo);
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
		_stage.GetNode(2, 1).ChangeToObstacle(ITEM_TYPE.OBSTACLE_BOULDER);
		Assert.Equal(ITEM_TYPE.OBSTACLE_BOULDER, _stage.GetNode(2, 1).item.type);
		Assert.False(_stage.GetNode(2, 1).item.Swappable());
		Assert.Empty(_stage.GetMatches());

		Build("01201",
		      "12012",
		      "00020",
		      "21201",
		      "12012");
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
		Assert.Contains(ITEM_TYPE.GEM_WIND_COL, AllTypes());

		Build("01201",
		      "12012",
		      "00000",
		      "01201",
		      "12012");
		_stage.FindMatches();
		Settle();
		Assert.Contains(ITEM_TYPE.GEM_RAINBOW, AllTypes());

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
		_stage.GetNode(2, 0).ChangeToSpecial(ITEM_TYPE.GEM_WIND_COL, 0);
		int[] column = Enumerable.Range(0, 5).Select(i => No(i, 0)).ToArray();
		_stage.FindMatches();
		Settle();
		Assert.Empty(column.Intersect(AllNos()));
	}

	// Builds the board as the match start does: a new stage, PlayStage.GenerateBoard with the start packet's gems on the board file's tiles.
	void Build(params string[] rows)
	{
		if (_stage != null)
		{
			UnityEngine.Object.Destroy(_stage.gameObject);
			Player.RunFrame();
		}
		_stage = new GameObject("PlayStage").AddComponent<PlayStage>();
		Unset(_stage, "ovenTouchItem", "touchedItem", "swappedItem");
		typeof(PlayStage).GetField("_localChar", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_stage, new SproutCharacter());

		Node.MAX_ROW = rows.Length;
		Node.MAX_COL = rows[0].Length;
		List<TILE_TYPE> tiles = LevelLoader.Instance.tileLayerData;
		tiles.Clear();
		List<ITEM_TYPE> gems = new List<ITEM_TYPE>();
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

	GameObject Root(string name)
	{
		GameObject go = new GameObject(name);
		_roots.Add(go);
		return go;
	}

	// A prefab as the game's Resources hold it: the component, with only the references the prefab itself sets.
	static T Prefab<T>(string path, params string[] unset) where T : Component
	{
		T c = Resources.Load<GameObject>(path).GetComponent<T>();
		Unset(c, unset);
		return c;
	}

	static SpriteRenderer[] Steps(Component prefab, int count)
	{
		SpriteRenderer[] steps = new SpriteRenderer[count];
		for (int k = 0; k < count; k++)
		{
			steps[k] = new GameObject("step" + k).AddComponent<SpriteRenderer>();
			steps[k].transform.SetParent(prefab.transform);
		}
		return steps;
	}

	static void Unset(Component c, params string[] fields)
	{
		foreach (string name in fields)
		{
			FieldInfo f = c.GetType().GetField(name);
			Component blank = f.GetValue(c) as Component;
			if (blank != null && blank.transform.parent == c.transform)
			{
				blank.transform.SetParent(s_unset.transform);
			}
			f.SetValue(c, null);
		}
	}
}
