/*
 * Shows a text message and closes itself after a given number of seconds.
 */
using TMPro;
using UnityEngine;

public class GameMsgPopup : BasePopup<GameMsgPopup>
{
	public TextMeshProUGUI msg;

	private float _duration;

	public static void Open(string message, float duration)
	{
		if (BasePopup<GameMsgPopup>._popup != null)
		{
			BasePopup<GameMsgPopup>._popup.msg.text = message;
			BasePopup<GameMsgPopup>._popup._duration = duration;
			BasePopup<GameMsgPopup>._popup.OpenPopup(null, null);
		}
	}

	protected override void OnOpen()
	{
		base.OnOpen();
		// ClosePopup is called by name after the _duration set in Open.
		Invoke("ClosePopup", _duration);
	}
}
