/*
 * Builds a scrolling grid of unlock entries, one per stage that CreatureUnlockData reports. The
 * grid is built once, the first time the popup opens, and reused on later opens.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CreatureUnlockPopup : BasePopup<CreatureUnlockPopup>
{
	public GameObject goContents;

	private bool _initialized;

	private RectTransform _contentRect;

	protected override void OnOpen()
	{
		base.OnOpen();
		// _initialized is set only at the end of Reload, so entries are added once and not
		// duplicated on reopen.
		if (!_initialized)
		{
			Reload();
		}
	}

	private void Reload()
	{
		int unlockCount = CreatureUnlockData.UnlockStageCount();
		_contentRect = goContents.GetComponent<RectTransform>();
		Vector2 cellSize = goContents.GetComponent<GridLayoutGroup>().cellSize;
		int constraintCount = goContents.GetComponent<GridLayoutGroup>().constraintCount;
		// Height is cell height times row count; e.g. 7 unlocks in 3 columns gives Ceil(7/3) = 3
		// rows.
		_contentRect.sizeDelta = new Vector2(_contentRect.sizeDelta.x, cellSize.y * Mathf.Ceil((float)unlockCount / constraintCount));
		// A zero-duration tween moves the content to half its height below the anchor at once.
		_contentRect.DOAnchorPosY(_contentRect.sizeDelta.y / -2f, 0f);
		for (int i = 0; i < unlockCount; i++)
		{
			CreatureUnlockData creatureUnlockData = CreatureUnlockData.Get(i);
			GameObject gameObject = Util.AddChild(goContents, (GameObject)Resources.Load("Prefabs/UI/List/UnlockItem"));
			gameObject.GetComponent<UIUnlockItem>().SetInfo(creatureUnlockData);
		}
		_initialized = true;
	}
}
