/*
 * Drives one team slot card: Reload fills its count, progress bar, rarity stars, duel badge and
 * powerup icons from a UserCreature, and SetUpgradable switches the level-up indicator. Selection
 * is shared through the static Selected field, so a press on a slot either starts a selection,
 * cancels it, or swaps this creature with the already selected team slot or collection item
 * (UICreatureItem.Selected). Every slot listens for the "SelectCreature" int event from Start to
 * OnDestroy and hides its buttons when a non-negative index arrives. SetEmpty and OnEquipPressed
 * handle the empty slot, which equips a creature or waits for one via SelectedEquip.
 */
using UnityEngine;
using Stores;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;


public class UITeamSlot : MonoBehaviour
{
    /// <summary>
    /// Shared by all slots: the team slot picked by the first press, read by the next press on any
    /// slot and by OnSwapPressed.
    /// </summary>
    public static UITeamSlot Selected;
    /// <summary>
    /// Slot that asked to be filled while no collection item was selected, set by OnEquipPressed
    /// before the view scrolls to the creature section.
    /// </summary>
    public static UITeamSlot SelectedEquip;

    [Header("[ Basic ]")]
    public TextMeshProUGUI title;
    public TextMeshProUGUI titleSlot; // SLOT1...SLOT9, CAMP
    public string creatureName;
    public Image iconCreature;
    public Image[] rarityStars;
    public GameObject goStars;
    public Image iconGem;
    public Image iconBg;
    public TextMeshProUGUI creatureLevel;

    [Header("[ Abilities ]")] // Powerups
    public UIPowerupIcon iconActive;
    GameObject _objLockActive;
    public UIPowerupIcon iconPassive;
    GameObject _objLockPassive;

    public GameObject _objObstacle;
    public Image iconObstacle;
    public GameObject goObsLock;

    public GameObject bestForDuel;

    [Header("[ Qty & Lv]")]
    public GameObject goProgressBase;
    public Image activeProgress;
    public GameObject goLevelUp_normal; // level up 버튼 (진행바 근처 노란 점)
    public GameObject goLevelUp;
    public Animator levelUpAnimator; // level up 버튼 깜빡 애니메이션
    public TextMeshProUGUI count;

    [Header("[ ATK & DEF ]")]
    public TextMeshProUGUI atkCount;
    public TextMeshProUGUI defCount;
    public Image attackLayout;

    [Header("[ UI ]")]
    public GameObject goButtons;


    [Header("[ For FTUE ]")]
    public GameObject goNormal;
    public GameObject goEquip;

    /// <summary>
    /// True only when the card count and the gold both cover the next upgrade, as decided in
    /// Reload.
    /// </summary>
    bool _upgradeNow;
    public bool IsUpgradableNow
    {
        get{
            return _upgradeNow;
        }
    }

    void Start()
    {
        UnityEventManager.StartListeningIntEvent("SelectCreature", OnCreaturSelected);
    }

    void OnDestroy(){
        UnityEventManager.StopListeningIntEvent("SelectCreature", OnCreaturSelected);
    }

    /// <summary>
    /// Negative indices are ignored, so the -1 that OnPressed broadcasts after opening a menu
    /// leaves that slot's buttons alone, while a real creature index closes them.
    /// </summary>
    void OnCreaturSelected(int selectedIndex){
        if(selectedIndex >= 0){
            if(goButtons.activeInHierarchy)
                goButtons.SetActive(false);
        }
    }

    /// <summary>
    /// The flag is cleared first so it stays false unless both arguments are true. Both upgradable
    /// branches show the same button and active bar sprite; they differ only in the "Jump" versus
    /// "Idle" animation and in setting the flag.
    /// </summary>
    public void SetUpgradable(bool isUpgradable, bool upgradeNow = false)
    {
        _upgradeNow = false;

        if (isUpgradable)
        {
            if (upgradeNow)
            {
                goLevelUp.SetActive(true);
                levelUpAnimator.Play("Jump");
                goLevelUp_normal.SetActive(false);
                activeProgress.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_active").sprite;
                _upgradeNow = true;
            }
            else
            {
                goLevelUp.SetActive(true);
                levelUpAnimator.Play("Idle");
                goLevelUp_normal.SetActive(false);
                activeProgress.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_active").sprite;
            }
        }
        else
        {
            goLevelUp.SetActive(false);
            goLevelUp_normal.SetActive(true);
            activeProgress.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_base").sprite;
        }
    }

    /// <summary>
    /// Level 13 counts as maxed. Below it, the next card and gold costs come from UpgradeData for
    /// the current level, and the bar fills with count over card cost, e.g. 5 of 10 cards gives
    /// "5/10", fill 0.5 and no upgrade. Image.fillAmount is clamped to 0..1, so extra cards still
    /// show a full bar.
    /// </summary>
    public void Reload(UserCreature uCreature)
    {
        if (uCreature.level < 13) // Card is not maxed
            {
            int nExpectCost = UpgradeData.GetNextCostCard(uCreature.level);
            int nExpectCost_Gold = UpgradeData.GetNextCostGold(uCreature.level);
            count.text = string.Format("{0}/{1}", uCreature.count, nExpectCost);
            if (uCreature.count >= nExpectCost) {
                // Gold must be strictly greater than the gold cost for the jumping button; with 10
                // cards of 10 and gold equal to the cost, the slot is upgradable but idle.
                if (AccountManager.CurrentUser.CurrentGold > nExpectCost_Gold) {
                    SetUpgradable(true, true);
                }
                else {
                    SetUpgradable(true);
                }
            } else {
                SetUpgradable(false);
            }
                            // us_card count / card Cost
            activeProgress.fillAmount = (float)uCreature.count / (float)nExpectCost;
        }
        else // card is maxed
        {
            count.text = string.Format("<color=#29F6FFFF>{0}</color>", LocalizationData.Get("LABEL_MAX"));
            activeProgress.fillAmount = 1;
            SetUpgradable(false);
        }

        // Stars up to and including the rarity index are shown, so rarity 0 shows one star and
        // rarity 4 all five; rarityStars needs at least five entries.
        for (int i = 0; i < 5; i++ ) {
            if (i <= uCreature.rarity) {
                rarityStars[i].gameObject.SetActive(true);
            } else {
                rarityStars[i].gameObject.SetActive(false);
            }
        }

        if (uCreature.cData.is_pvp == 1)
        {
            bestForDuel.SetActive(true);
        }
        else
        {
            bestForDuel.SetActive(false);
        }

        // ACTIVE Powerup
        var powerupActive = PowerUpData.Get(uCreature.cData.active);
        if (powerupActive != null)
        {
            Image imgPowerupBG = Resources.Load<Image>(powerupActive.iconBg);
            Image imgPowerupSymbol = Resources.Load<Image>(powerupActive.iconSymbol);
            iconActive.powerupName = powerupActive.name;
            iconActive.iconBG.overrideSprite = imgPowerupBG.sprite;
            iconActive.icon.overrideSprite = imgPowerupSymbol.sprite;


            // A lock icon child is added while the creature is below the powerup's unlock level;
            // the field check keeps repeated reloads from adding a second one.
            if (powerupActive.unlock_level > uCreature.level)
            {
                iconActive.isLocked = true;
                if (_objLockActive == null)
                {
                    _objLockActive = Util.AddChild(iconActive.gameObject, Resources.Load<GameObject>("Prefabs/Powerups/icon_locked"));
                }
            }
            else
            {
                iconActive.isLocked = false;
                if (_objLockActive != null)
                {
                    Destroy(_objLockActive);
                }
            }
        }

        // PASSIVE Powerup
        var powerupPassive = PowerUpData.Get(uCreature.cData.passive);
        if (powerupPassive != null)
        {
            Image imgPowerupBG = Resources.Load<Image>(powerupPassive.iconBg);
            Image imgPowerupSymbol = Resources.Load<Image>(powerupPassive.iconSymbol);
            iconPassive.powerupName = powerupPassive.name;

            // Unlike the active branch, each sprite is replaced only when its resource loaded,
            // otherwise the previous sprite stays.
            if (imgPowerupBG != null)
                iconPassive.iconBG.overrideSprite = imgPowerupBG.sprite;
            if (imgPowerupSymbol != null)
                iconPassive.icon.overrideSprite =imgPowerupSymbol.sprite;

            if (powerupPassive.unlock_level > uCreature.level)
            {
                iconPassive.isLocked = true;
                if (_objLockPassive == null)
                {
                    _objLockPassive = Util.AddChild(iconPassive.gameObject, Resources.Load<GameObject>("Prefabs/Powerups/icon_locked"));
                }
            }
            else
            {
                iconPassive.isLocked = false;
                if (_objLockPassive != null)
                {
                    Destroy(_objLockPassive);
                }
            }
        }
    }

    /// <summary>
    /// Swaps the normal layout for the equip layout and retitles the card, making it the target of
    /// OnEquipPressed.
    /// </summary>
    public void SetEmpty()
    {
        goNormal.SetActive(false);
        goEquip.SetActive(true);

        title.text = LocalizationData.Get("LABEL_TEAM_SLOT_EQUIP");  // Equip
    }

    /// <summary>
    /// Returns its argument unchanged; it touches no UI.
    /// </summary>
    public int ReloadHP(int hp)
    {
        return hp;
    }

    /// <summary>
    /// With a slot already selected, its buttons close and either the same slot is unselected or
    /// the two team creatures are swapped; both paths return early. Otherwise this slot becomes
    /// Selected and is swapped with a selected collection item or gets a toggled context menu.
    /// CANCEL and INFO clear Selected, while SWAP keeps it because OnSwapPressed reads it.
    /// </summary>
    public void OnPressed()
    {
        if( Selected != null )
        {
            Selected.goButtons.SetActive(false);

            if( Selected == this )
            {
                Selected = null;
                return;
            }

            else
            {
                SwapModePopup.SwapInTeams(Selected.creatureName, creatureName);
                return;
            }
        }
        else
        {
            // If the selected card is in my creature's collection view (not a team position)
            Selected = this;

            if (UICreatureItem.Selected != null)
            {
                SwapModePopup.Swap(Selected.creatureName, UICreatureItem.Selected.creatureName);
            }
            else
            {
                if( goButtons.activeInHierarchy ){
                    goButtons.SetActive(false);
                }
                else
                {
                    ContextMenuPopup.OpenTeam(
                        goButtons.transform.position,
                        delegate(ContextMenuResult result)
                        {
                            if( result == ContextMenuResult.CANCEL )
                            {
                                Selected = null;
                            }
                            else if( result == ContextMenuResult.INFO )
                            {
                                Selected = null;
                                OnInfoPressed();
                            }
                            else if( result == ContextMenuResult.SWAP )
                            {
                                OnSwapPressed();
                            }
                        }
                    );
                }
            }
        }

        // Reached only when this press started a selection; -1 tells other listeners a slot, not a
        // creature index, was picked.
        UnityEventManager.TriggerIntEvent("SelectCreature", -1);
    }

    public void OnInfoPressed()
    {
        CreaturePopup.Open(creatureName, null);
        BasePopup<SwapModePopup>.Close();
    }

    public void OnLayoutPressed()
    {
        LayoutPopup.Open(creatureName, null);
    }

    /// <summary>
    /// Needs UITeamSlot.Selected to be set, as the SWAP menu result leaves it.
    /// </summary>
    public void OnSwapPressed()
    {
        if (UICreatureItem.Selected != null)
        {
            SwapModePopup.Swap(UITeamSlot.Selected.creatureName, UICreatureItem.Selected.creatureName);
        }
        else
        {
            SwapModePopup.Open(UITeamSlot.Selected.creatureName);
        }
    }

    public void OnUpgradePressed()
    {
        CreaturePopup.Open(creatureName, null);
        BasePopup<SwapModePopup>.Close();
    }

    /// <summary>
    /// With a collection item chosen, it is equipped and every view that currently exists is
    /// reloaded before the swap popup closes. Otherwise the slot is remembered and the team scroll
    /// moves to the creature list to pick one.
    /// </summary>
    public void OnEquipPressed()
    {
        if( UICreatureItem.Selected != null )
        {
            AccountManager.CurrentUser.EquipCreature(UICreatureItem.Selected.creatureName);
            if( UIMyTeam.Instance != null )
                UIMyTeam.Instance.Reload();
            if (UICreatures.Instance != null)
                UICreatures.Instance.Reload();
            if ( LobbyStage.Instance != null)
                LobbyStage.Instance.Reload();
            BasePopup<SwapModePopup>.Close();
        }
        else
        {
            SelectedEquip = this;
            UITeamScroll.Instance.MoveCreatureSection(true);
        }
    }
}
