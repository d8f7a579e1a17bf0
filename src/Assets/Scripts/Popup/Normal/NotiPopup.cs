/*
 * Shows a title and message that close with an OK button, or a bare message that closes itself
 * after a set time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class NotiPopup : BasePopup<NotiPopup>
{
    public Text txtTitle;
    public Text txtDesc;

    #region init popup
    public static void Open(string title, string msg, OnPopupConfirm cb = null)
    {
        if (_popup != null)
        {
            // cb is passed as the confirm callback, with no close callback.
            _popup.OpenPopup(null, cb);
            _popup.ReloadInfo(title, msg);
        }
    }

    public static void Display(string msg, float duration)
    {
        if (_popup != null)
        {
            _popup.OpenPopup();
            _popup.DisplayMessage(msg, duration);
        }
    }

    private void ReloadInfo(string title, string msg)
    {
        txtTitle.text = title;
        txtDesc.text = msg;
    }

    private void DisplayMessage(string msg, float duration)
    {
        // Timed messages clear any title left from an earlier Open.
        txtTitle.text = string.Empty;
        txtDesc.text = msg;

        StartCoroutine(RunClose(duration));
    }

    IEnumerator RunClose(float duration)
    {
        // duration is counted in seconds of scaled game time, as WaitForSeconds measures it.
        yield return new WaitForSeconds(duration);
        ClosePopup();
    }
    #endregion


    #region UI Events
    public void OnOkPressed()
    {
        ClosePopup();
    }
    #endregion
}
