/*
 * Fills the profile popup with the current user's level, experience progress and the level chest
 * name whenever it opens.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfilePopup : BasePopup<ProfilePopup>
{
    public TextMeshProUGUI title;

    public Image levelProgress1;
    public TextMeshProUGUI level;
    public TextMeshProUGUI exp;

    public TextMeshProUGUI chestName;
    protected override void OpenPopup(OnPopupClose close, OnPopupConfirm confirm)
    {
        base.OpenPopup();

        int currentExp = AccountManager.CurrentUser.CurrentExp;
        int currentLv = AccountManager.CurrentUser.CurrentLv;
        level.text = string.Format("{0}", currentLv);
        // Progress becomes the bar's fill amount, and the exp label reads ExpData's LastCurrent
        // and LastTotalCurrent after GetProgress has been called.
        float progress = ExpData.GetProgress(currentLv, currentExp);

        levelProgress1.fillAmount = progress;
        exp.text = string.Format("{0}/{1}", ExpData.LastCurrent, ExpData.LastTotalCurrent);

        chestName.text = LocalizationData.Get("ITEM_GACHA_LEVEL_TITLE");
    }
}
