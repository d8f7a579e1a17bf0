/*
 * Backs a currency popup with two modes. OpenBuyGold prices the gold shortfall in gems and
 * exchanges them on Buy, passing the result to the confirm callback. OpenGem only shows a message,
 * and Buy just closes. Closing by any other path reports confirm false to the callback.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyPopup : BasePopup<CurrencyPopup>
{
	public TextMeshProUGUI title;

	public TextMeshProUGUI desc;

	public TextMeshProUGUI price;

	private int _demandGold;

	private int _buyGem;

	public static void OpenBuyGold(int demandGold, OnPopupConfirm confirm)
	{
		if (BasePopup<CurrencyPopup>._popup != null)
		{
			BasePopup<CurrencyPopup>._popup.ReloadInfo(demandGold);
			BasePopup<CurrencyPopup>._popup.OpenPopup(null, confirm);
		}
	}

	public static void OpenGem()
	{
		if (BasePopup<CurrencyPopup>._popup != null)
		{
			BasePopup<CurrencyPopup>._popup.ReloadInfo();
			BasePopup<CurrencyPopup>._popup.OpenPopup(null, null);
		}
	}

	private void ReloadInfo(int demandGold)
	{
		_demandGold = demandGold;
		int shortGold = _demandGold - AccountManager.CurrentUser.CurrentGold;
		// Shortfall is converted at 20 gold per gem, rounded up; e.g. demand 150 with 100 held
		// gives 50 / 20 = 2.5, so 3 gems.
		_buyGem = Mathf.CeilToInt((float)shortGold / 20f);
		desc.text = LocalizationData.Get("POPUP_CURRENCY_DESC");
		price.text = $"{_buyGem}<sprite name=gem>";
	}

	private void ReloadInfo()
	{
		// Zero gems marks the message-only mode that OnBuyPressed checks.
		_buyGem = 0;
		desc.text = LocalizationData.Get("POPUP_CURRENCY_MSG");
		price.text = LocalizationData.Get("POPUP_CURRENCY_BUTTON");
	}

	protected override void OnClose()
	{
		base.OnClose();
		// Any close that still holds a callback counts as a declined purchase.
		if (_confirmCallback != null)
		{
			_confirmCallback(confirm: false);
		}
	}

	public void OnBuyPressed()
	{
		if (_buyGem == 0)
		{
			ClosePopup();
			return;
		}
		// The callback is taken out before ClosePopup so OnClose does not report false while the
		// exchange is still pending. Only a zero errno passes true to it; the two known errors
		// show a warning instead.
		OnPopupConfirm callback = _confirmCallback;
		_confirmCallback = null;
		BasePopup<LoadingPopup>.Open();
		Singleton<ApiSender>.Instance.P_USER_EXCHANGE_DIAMOND_TO_GOLD(_demandGold, delegate(JSONObject recv)
		{
			BasePopup<LoadingPopup>.Close();
			int errno = (int)recv["errno"].n;
			if (errno == 0)
			{
				callback(confirm: true);
			}
			else if (errno == -2005)
			{
				WarningPopup.Open("ERROR_TITLE_GENERAL", "ERROR_NOT_ENOUGH_GEM");
			}
			else if (errno == -1)
			{
				WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_PURCHASE");
			}
		});
		ClosePopup();
	}
}
