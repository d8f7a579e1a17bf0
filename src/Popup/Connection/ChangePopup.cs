/*
 * Lets the player rename their account. The field starts with the current name, capped at 16
 * characters, with a live (n/16) counter. On submit, empty or overlong input shows a warning.
 * Otherwise a loading popup covers the change-name request, and on errno 0 the lobby reloads if
 * present and the popup closes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class ChangePopup : BasePopup<ChangePopup>
{
    public TMP_InputField inputAccount;
    public TextMeshProUGUI nameLength;

    protected override void OpenPopup(OnPopupClose close, OnPopupConfirm confirm)
    {
        base.OpenPopup(close, confirm);
        inputAccount.text = AccountManager.CurrentUser.UserName;
        inputAccount.characterLimit = 16;
        nameLength.text = string.Format("({0}/{1})", inputAccount.text.Length, 16);
    }

    public void OnChangePressed()
    {
        if(string.IsNullOrEmpty(inputAccount.text))
        {
            WarningPopup.Open("ERROR_TITLE_GENERAL", "Please type in your name...");
            return;
        }

        if (inputAccount.text.Length > 16)
        {
            WarningPopup.Open("ERROR_TITLE_GENERAL", "Up to 16 characters.");
            return;
        }

        LoadingPopup.Open();
        Singleton<ApiSender>.Instance.P_USER_CHANGE_NAME(inputAccount.text, (JSONObject recv) =>
        {
            LoadingPopup.Close();
            // A nonzero errno only removes the loading popup, leaving this popup open with the
            // typed name.
            if (recv["errno"].n == 0)
            {
                if (SceneSingleton<LobbyStage>.Instance != null)
                {
                    SceneSingleton<LobbyStage>.Instance.Reload();
                }
                ClosePopup();
            }
        });
    }

    public void OnNameChanged()
    {
        nameLength.text = string.Format("({0}/{1})", inputAccount.text.Length, 16);
    }
}
