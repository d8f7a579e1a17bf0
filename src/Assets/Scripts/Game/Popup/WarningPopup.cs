/*
 * Shows a warning whose title and message are localization keys resolved through LocalizationData.
 * Both Open overloads open the singleton first and then set the text; the second also registers a
 * callback run when the popup closes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WarningPopup : BasePopup<WarningPopup>
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI msg;

    public static void Open(string titleKey, string msgKey)
    {
        if (_popup != null)
        {
            _popup.OpenPopup(null, null);
            _popup.ReloadInfo(titleKey, msgKey);
        }
    }

    public static void Open(string titleKey, string msgKey, OnPopupClose callback)
    {
        if (_popup != null)
        {
            _popup.OpenPopup(callback, null);
            _popup.ReloadInfo(titleKey, msgKey);
        }
    }

    void ReloadInfo(string titieKey, string msgKey)
    {
        title.text = LocalizationData.Get(titieKey);
        msg.text = LocalizationData.Get(msgKey);
    }
}
