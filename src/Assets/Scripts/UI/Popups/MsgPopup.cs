/*
 * Opens the shared message popup with a close callback and shows the localized text for a key;
 * without an instance nothing happens.
 */
using UnityEngine;
using TMPro;

public class MsgPopup : BasePopup<MsgPopup>
{
	public TextMeshProUGUI msg;

	//------------------------------------------
	public static void Open(string msgKey, OnPopupClose callback)
	{
		if (_popup != null)
		{
			_popup.OpenPopup(callback);
			_popup.ReloadInfo(msgKey);
		}
	}

	//------------------------------------------
	void ReloadInfo(string msgKey)
	{
		msg.text = LocalizationData.Get(msgKey);
	}
}
