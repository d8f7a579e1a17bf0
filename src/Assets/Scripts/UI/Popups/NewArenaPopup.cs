/*
 * Rebuilds a column of arena tier items on each opening, marks tiers above the current one
 * inactive, shrinks every other tier to 70 percent and scrolls to the current one. OpenNew sets a
 * flag that shows the current tier's new effect, and closing clears it.
 */
using System.Collections.Generic;
using UnityEngine;

public class NewArenaPopup : BasePopup<NewArenaPopup>
{
	public const float HEIGHT_PROGRESS = 300f;

	[HeaderAttribute("[ New Arena ]")]
	public RectTransform rtContents;
	public float[] contentPos;
	List<UIArenaTierItem> _items = new List<UIArenaTierItem>();

	public bool bOpenNew;
	//--------------------------------------
	public static void OpenNew(OnPopupClose callback = null)
	{
		_popup.bOpenNew = true;
		_popup.OpenPopup(callback);
	}
	//--------------------------------------
	protected override void OnOpen()
	{
		base.OnOpen();

		// Destroying the previous opening's items keeps the rebuilt list from stacking duplicates.
		for (int i = 0; i < _items.Count; i++)
			GameObject.Destroy(_items[i].gameObject);
		_items.Clear();

		List<PvPData> all = PvPData.GetAll();
		float currentPos = 0;
		for (int i = all.Count - 1; i >= 0; i--)
		{
			PvPData pvp = all[i];
			GameObject go = Util.AddChild(rtContents.gameObject, Resources.Load<GameObject>("Prefabs/UI/List/ArenaTierItem"));

			UIArenaTierItem item = go.GetComponent<UIArenaTierItem>();
			item.SetInfo(pvp);
			_items.Add(item);

			if (pvp.id > PvPData.Current.id)
			{
				item.SetArenaInactive();
			}


			if (pvp == PvPData.Current)
			{
				// The offset uses the data index at 300 per step, so a current tier at index 2
				// scrolls the content to y -600; with no match it stays 0.
				currentPos = HEIGHT_PROGRESS * i;
				item.SetArenaActive();
				if (bOpenNew)
					item.fxNewParticle.SetActive(true);
				else
					item.fxNewParticle.SetActive(false);
			}
			else
			{
				go.transform.localScale = Vector3.one * 0.7f;
				item.fxNewParticle.SetActive(false);
			}
		}

		rtContents.anchoredPosition = new Vector2(0, -currentPos);
	}
	//--------------------------------------
	protected override void OnClose()
	{
		base.OnClose();

		bOpenNew = false;
	}
}
