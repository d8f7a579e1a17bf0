/*
 * Shows a creature's title, attack value and attack-layout icon, looked up by creature name for
 * the current user.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LayoutPopup : BasePopup<LayoutPopup>
{
    [Header("[ Creature Info ]")]
    public TextMeshProUGUI creatureName;
    public TextMeshProUGUI atkCount;
    public Image attackLayout;

    UserCreature _userCreature;

    public static void Open(string cName, OnPopupClose cb = null)
    {
        if(_popup != null)
        {
            _popup.OpenPopup(cb);
            _popup.ReloadInfo(cName);
        }
    }

    void ReloadInfo(string cName)
    {
        _userCreature = AccountManager.CurrentUser.GetCreature(cName);
        ReloadInfo(_userCreature);
    }

    void ReloadInfo(UserCreature uCreature)
    {
        // An unknown name yields null, and the fields then keep whatever the previous opening
        // showed.
        if(uCreature != null)
        {
            creatureName.text = uCreature.cData.Title;

            HPData hpData = HPData.Get(uCreature.cData.attack_layout);

            // The icon comes from a SpriteRenderer prefab at the Resources path stored in the
            // HPData entry for the creature's attack_layout.
            SpriteRenderer aSpr = Resources.Load<SpriteRenderer>(hpData.icon);
            attackLayout.overrideSprite = aSpr.sprite;

            atkCount.text = uCreature.cData.attack.ToString();
        }
    }
}
