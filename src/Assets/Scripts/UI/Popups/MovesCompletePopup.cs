/*
 * Pops up a title with a delayed scale-in. If the minimap is open on opening, it toggles the
 * opponent camera; on closing, it toggles the camera again only when the minimap is closed and the
 * game is not PvE.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class MovesCompletePopup : BasePopup<MovesCompletePopup>
{
	public GameObject goCompleted;
	public TextMeshProUGUI title;

	//------------------------------------------
	public static void Open(string strTitle)
	{
		_popup.OpenPopup(null);
		_popup.ReloadInfo(strTitle);
	}

	//------------------------------------------
	void ReloadInfo(string strTitle)
	{
		if (UIController.IsMinimapOpen)
		{
			OpponentStage.Instance.ToggleCamera();
		}
		title.text = strTitle;
		goCompleted.transform.localScale = Vector3.zero;
		goCompleted.transform.DOScale(Vector3.one, 0.5f).SetDelay(0.5f).SetEase(Ease.OutBack);
	}

	//------------------------------------------
	public void ClosePressed()
	{
		if (!UIController.IsMinimapOpen && !PlayManager.IsPvE)
		{
			OpponentStage.Instance.ToggleCamera();
		}

		OnClosePressed();
	}
}
