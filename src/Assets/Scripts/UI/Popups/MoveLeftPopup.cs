/*
 * Shows the remaining move count in a popup that slides in to x 0, waits 0.2 seconds, slides out
 * to x 1500 and closes itself.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class MoveLeftPopup : BasePopup<MoveLeftPopup>
{
	public TextMeshProUGUI moveText;

	//---------------------------
	int _tweenMove1;
	int _tweenMove2;

	//---------------------------
	public static void Open(int nLeftMove)
	{
		// A reopen while sliding cancels both stored tweens, so the old chain cannot close the
		// reopened popup.
		if (IsOpen)
		{
			LeanTween.cancel(_popup._tweenMove1);
			LeanTween.cancel(_popup._tweenMove2);
		}

		_popup.moveText.text = string.Format("{0}", nLeftMove);

		_popup.OpenPopup(null);
	}

	//---------------------------
	protected override void OnOpen()
	{
		base.OnOpen();
		LeanTween.moveLocalX(goPopup, -1500, 0f);
		_tweenMove1 = LeanTween.moveLocalX(goPopup, 0, 1f).setEaseOutBack().setOnComplete(() =>
		{
			_tweenMove2 = LeanTween.moveLocalX(goPopup, 1500, 0.8f).setDelay(0.2f).setEaseOutQuad().setOnComplete(()=>
			{
				ClosePopup();
			}).id;
		}).id;
	}
}
