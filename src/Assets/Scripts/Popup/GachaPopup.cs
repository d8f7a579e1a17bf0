/*
 * Lists the results of a gacha opening: gold and gem rows when those amounts are nonzero, then a
 * row per creature. The popup offers team editing instead of OK when any creature levels up.
 * Closing hides the gacha stage.
 */
using System.Collections.Generic;
using UnityEngine;

public class GachaPopup : BasePopup<GachaPopup>
{
	public GameObject goResult;

	public GameObject goOk;

	public GameObject goEditTeam;

	public GameObject goBackButton;

	private bool _bEditMyTeam;

	private List<GachaCreature> _results;

	private List<GameObject> _goResultItems = new List<GameObject>();

	public static void Open(List<GachaCreature> results, OnPopupConfirm cb = null)
	{
		if (BasePopup<GachaPopup>._popup != null)
		{
			BasePopup<GachaPopup>._popup.SetResult(results);
			BasePopup<GachaPopup>._popup.OpenPopup(null, cb);
		}
	}

	private void SetResult(List<GachaCreature> results)
	{
		_results = results;
	}

	protected override void OnOpen()
	{
		// Rows from the previous opening are destroyed before new ones are built.
		for (int i = 0; i < _goResultItems.Count; i++)
		{
			Object.Destroy(_goResultItems[i]);
		}
		_goResultItems.Clear();
		_bEditMyTeam = false;
		bool levelUp = false;
		if (AccountManager.CurrentUser.openGachaGold > 0)
		{
			GameObject resultItem = Util.AddChild(goResult, (GameObject)Resources.Load("Prefabs/UI/List/GachaResultItem"));
			resultItem.GetComponent<UIGachaResultItem>().SetInfo(GachaResult.Gold, null, AccountManager.CurrentUser.openGachaGold, out _);
			_goResultItems.Add(resultItem);
		}
		if (AccountManager.CurrentUser.openGachaGem > 0)
		{
			GameObject resultItem = Util.AddChild(goResult, (GameObject)Resources.Load("Prefabs/UI/List/GachaResultItem"));
			resultItem.GetComponent<UIGachaResultItem>().SetInfo(GachaResult.Gem, null, AccountManager.CurrentUser.openGachaGem, out _);
			_goResultItems.Add(resultItem);
		}
		for (int j = 0; j < _results.Count; j++)
		{
			GameObject resultItem = Util.AddChild(goResult, (GameObject)Resources.Load("Prefabs/UI/List/GachaResultItem"));
			resultItem.GetComponent<UIGachaResultItem>().SetInfo(GachaResult.Creature, _results[j], _results[j].getCount, out bool creatureLevelUp);
			// Any level-up switches the button to team editing, but _bEditMyTeam is set only if
			// the creature is in the player's team.
			if (creatureLevelUp)
			{
				levelUp = true;
				UserCreature team = AccountManager.CurrentUser.GetTeam(_results[j].name);
				if (team != null)
				{
					_bEditMyTeam = true;
				}
			}
			_goResultItems.Add(resultItem);
		}
		if (levelUp)
		{
			goOk.SetActive(value: false);
			goEditTeam.SetActive(value: true);
		}
		else
		{
			goOk.SetActive(value: true);
			goEditTeam.SetActive(value: false);
		}
		goBackButton.SetActive(value: true);
	}

	protected override void OnClose()
	{
		GachaStage.Hide();
	}

	public void OnEditTeamPressed()
	{
		ClosePopup();
		// The page scroll event is skipped only when a team creature leveled up and the upgrade
		// tutorial is available; in every other case it fires with 1.
		if (!_bEditMyTeam || !FTUEPopup.AvailableUpgradeFTUE)
		{
			UnityEventManager.TriggerIntEvent("PageScroll", 1);
		}
	}
}
