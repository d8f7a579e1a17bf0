/*
 * Alerts the player to an objective or obstacle, showing its icon, title and description from
 * ObjectiveData.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ObjectivePopup : BasePopup<ObjectivePopup>
{
    public Image icon;
    public TextMeshProUGUI alertType;
    public TextMeshProUGUI title;
    public TextMeshProUGUI desc;

    #region init popup
    public static void Open(ObjectiveData oData)
    {
        _popup.OpenPopup();
        _popup.ReloadInfo(oData);
    }

    public static void Open(ObjectiveData oData, OnPopupClose callback)
    {
        _popup.OpenPopup(callback);
        _popup.ReloadInfo(oData);
    }

    private void ReloadInfo(ObjectiveData oData)
    {
        // The icon sprite is taken from a SpriteRenderer loaded through CachedResources at the
        // data's icon path.
        icon.sprite = CachedResources.Load<SpriteRenderer>(oData.icon).sprite;
        var objTitle = oData.Title;
        // The three power gem title keys get the objective alert heading; every other title gets
        // the obstacle heading.
        switch (objTitle)
        {
            case "objective_powergem_sweep":
            case "objective_powergem_bomb":
            case "objective_powergem_rainbow":
                alertType.text = LocalizationData.Get("POPUP_OBJECTIVE_ALERT_TITLE");
                break;
            default:
                alertType.text = LocalizationData.Get("POPUP_OBSTACLE_ALERT_TITLE");
                break;
        }

        // The title is shown as the raw value matched above.
        title.text = objTitle;
        desc.text = oData.Desc;
    }
    #endregion
}
