/*
 * Countdown overlay driven through static members: SetTimer writes a preformatted time string,
 * ShowTimer toggles the panel, and IsOn reports whether the background is active. Opening starts
 * an endless pulsing fade on the background.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TimeLeftPopup : BasePopup<TimeLeftPopup> {
	public TextMeshProUGUI	timeText;

	//----------------------------------------------------
	public static bool IsOn {
		get {
			if(_popup.goPopupBG.activeInHierarchy) {
				return true;
			}
			return false;
		}
	}

	//----------------------------------------------------
	public static void ShowTimer(bool bShow) {
		// Toggles only the panel; IsOn reads the background, so it can stay true while the timer
		// is hidden.
		_popup.goPopup.SetActive(bShow);
	}

	//----------------------------------------------------
	public static void SetTimer(string remainTime) {
		_popup.timeText.text = remainTime;
	}

	//----------------------------------------------------
	protected override void OnOpen() {
		base.OnOpen();

		Image img = goPopupBG.GetComponent<Image>();
		if(img != null) {
			// Alpha snaps to full instantly, then fades to 0 and back over 0.5 seconds each way,
			// repeating forever.
			img.DOFade(1, 0);
			img.DOFade(0, 0.5f).SetLoops(-1, LoopType.Yoyo);
		}
	}
}
