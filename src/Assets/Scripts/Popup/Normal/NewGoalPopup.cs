/*
 * Shows a goal notice with a title, description and an icon picked by objective type; each Open
 * overload opens the base popup, one with a close callback, then fills the fields through
 * ReloadInfo.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewGoalPopup : BasePopup<NewGoalPopup>
{
    public Image icon;
    public TextMeshProUGUI title;
    public TextMeshProUGUI desc;

    #region init popup
    public static void Open(string strTitle, string strDesc, OBJECTIVE_TYPE type)
    {
        _popup.OpenPopup();
        _popup.ReloadInfo(strTitle, strDesc, type);
    }

    public static void Open(string strTitle, string strDesc, OBJECTIVE_TYPE type, OnPopupClose callback)
    {
        _popup.OpenPopup(callback);
        _popup.ReloadInfo(strTitle, strDesc, type);
    }


    private void ReloadInfo(string strTitle, string strDesc, OBJECTIVE_TYPE type)
    {
        // Only the three power gem types set the icon; any other type keeps the sprite from the
        // previous open.
        switch (type)
        {
            case OBJECTIVE_TYPE.POWERGEM_BOMB:
                icon.sprite = Configure.PowerGemBombSprite();
                break;
            case OBJECTIVE_TYPE.POWERGEM_SWEEP:
                icon.sprite = Configure.PowerGemSweepSprite();
                break;
            case OBJECTIVE_TYPE.POWERGEM_RAINBOW:
                icon.sprite = Configure.ItemSprite(ITEM_TYPE.GEM_RAINBOW);
                break;
        }

        title.text = strTitle;
        desc.text = strDesc;
    }

    #endregion
}
