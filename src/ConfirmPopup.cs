/*
 * Shows a title and message with confirm and cancel buttons, then reports the choice to a bool
 * callback: true from confirm, false from cancel or any other close. Both Open overloads do
 * nothing when no popup instance exists.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConfirmPopup : BasePopup<ConfirmPopup> {
	public TextMeshProUGUI title;
	public TextMeshProUGUI msg;
	public TextMeshProUGUI ok;		// maybe null
	public TextMeshProUGUI cancel;	// maybe null

    public static void Open(string strTitie, string strMsg, OnPopupConfirm callback)
	{
		if (_popup != null)
		{
			_popup.OpenPopup(null, callback);
			// This overload leaves the ok and cancel labels untouched, so text set by an earlier
			// four-string call stays.
			_popup.ReloadInfo(strTitie, strMsg);
		}
    }

	public static void Open(string strTitie, string strMsg, string strOk, string strCancel, OnPopupConfirm callback)
	{
		if (_popup != null)
		{
			_popup.OpenPopup(null, callback);
			_popup.ReloadInfo(strTitie, strMsg, strOk, strCancel);
		}
    }

    private void ReloadInfo(string titieKey, string msgKey)
	{
		title.text = titieKey;
		msg.text = msgKey;
	}
	private void ReloadInfo(string strTitie, string strMsg, string strOk, string strCancel)
	{
		title.text = strTitie;
		msg.text = strMsg;
		ok.text = strOk;
		cancel.text = strCancel;
	}

	protected override void ClosePopup()
	{
		base.ClosePopup();
		
		if (_confirmCallback != null)
		{
			_confirmCallback(false);
		}
	}

    public void OnConfirmPressed()
	{
		if (_confirmCallback != null)
		{
			_confirmCallback(true);
		}
		// Cleared before ClosePopup so the override above does not report false right after true.
		_confirmCallback = null;

		ClosePopup();
	}

	public void OnCancelPressed()
	{
		if (_confirmCallback != null)
		{
			_confirmCallback(false);
		}
		_confirmCallback = null;

		ClosePopup();
	}
}
