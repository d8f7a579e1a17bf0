/*
 * Flashes one rating object chosen by index and hides all ratings after one second.
 */
using UnityEngine;

public class InspiringPopup : BasePopup<InspiringPopup>
{
	public GameObject[] ratings;

	public static void Open(int encouraging)
	{
		if (!BasePopup<InspiringPopup>.IsOpen && BasePopup<InspiringPopup>._popup != null)
		{
			// encouraging indexes ratings directly and must be within its bounds.
			BasePopup<InspiringPopup>._popup.ratings[encouraging].SetActive(value: true);
			BasePopup<InspiringPopup>.Open();
		}
	}

	protected override void OnOpen()
	{
		// OnClose is invoked by name only to hide every rating after one second.
		Invoke("OnClose", 1f);
	}

	protected override void OnClose()
	{
		for (int i = 0; i < ratings.Length; i++)
		{
			ratings[i].SetActive(value: false);
		}
	}
}
