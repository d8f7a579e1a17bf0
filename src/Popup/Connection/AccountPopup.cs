/*
 * Shows and hides its panel directly rather than through the base popup, and on close runs the
 * close callback before hiding the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AccountPopup : BasePopup<AccountPopup>
{
    public InputField inputAccount;
    protected override void OpenPopup(OnPopupClose close, OnPopupConfirm confirm)
    {
        _closeCallback = close;
        _confirmCallback = confirm;
        goPopup.SetActive(true);       
    }

    protected override void ClosePopup()
    {
        if (_closeCallback != null)
        {
            _closeCallback();
        }

        goPopup.SetActive(false);
    }

    public void OnConnectPressed()
    {
    }
}
