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
		for (int i = 0; i < _goResultItems.Count; i++)
		{
			Object.Destroy(_goResultItems[i]);
		}
		_goResultItems.Clear();
		_bEditMyTeam = false;
		bool flag = false;
		if (AccountManager.CurrentUser.openGachaGold > 0)
		{
			GameObject gameObject = Util.AddChild(goResult, (GameObject)Resources.Load("Prefabs/UI/List/GachaResultItem"));
			UIGachaResultItem component = gameObject.GetComponent<UIGachaResultItem>();
			int openGachaGold = AccountManager.CurrentUser.openGachaGold;
			bool flag2 = false;
			component.SetInfo(GachaResult.Gold, null, openGachaGold, out flag2);
			_goResultItems.Add(gameObject);
		}
		if (AccountManager.CurrentUser.openGachaGem > 0)
		{
			GameObject gameObject2 = Util.AddChild(goResult, (GameObject)Resources.Load("Prefabs/UI/List/GachaResultItem"));
			UIGachaResultItem component2 = gameObject2.GetComponent<UIGachaResultItem>();
			int openGachaGem = AccountManager.CurrentUser.openGachaGem;
			bool flag3 = false;
			component2.SetInfo(GachaResult.Gem, null, openGachaGem, out flag3);
			_goResultItems.Add(gameObject2);
		}
		for (int j = 0; j < _results.Count; j++)
		{
			GameObject gameObject3 = Util.AddChild(goResult, (GameObject)Resources.Load("Prefabs/UI/List/GachaResultItem"));
			UIGachaResultItem component3 = gameObject3.GetComponent<UIGachaResultItem>();
			bool flag4 = false;
			component3.SetInfo(GachaResult.Creature, _results[j], _results[j].getCount, out flag4);
			if (flag4)
			{
				flag = true;
				UserCreature team = AccountManager.CurrentUser.GetTeam(_results[j].name);
				if (team != null)
				{
					_bEditMyTeam = true;
				}
			}
			_goResultItems.Add(gameObject3);
		}
		if (flag)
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
		if (!_bEditMyTeam || !FTUEPopup.AvailableUpgradeFTUE)
		{
			UnityEventManager.TriggerIntEvent("PageScroll", 1);
		}
	}
}
