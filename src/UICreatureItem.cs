/*
 * Drives one creature card: it binds a user creature, loads its avatar, gem and ability art, and
 * shows level, card progress, upgrade readiness, rarity stars and gray styling for locked cards.
 * Start looks the creature up by creatureName and only loads images, so ReloadInfo or SetCreature
 * must run to fill the stats. LoadImages and ReloadInfo each recompute the locked state, which
 * OnPressed then reads to choose between the unlock popup, equipping or a SelectCreature event.
 * The upgrade button disables the page and opens the creature popup after a short delay,
 * re-enabling the page from the popup's callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class UICreatureItem : MonoBehaviour
{
    /// <summary>
    /// Not assigned in this class; IsSelectedEquipped is false while it is null and otherwise reads
    /// its equipped marker.
    /// </summary>
    public static UICreatureItem Selected;
    public static bool IsSelectedEquipped
    {
        get { return Selected != null && Selected.goEquipped.activeInHierarchy; }
    }

    public Image avatar;
    public Image iconGem;
    public Image bg;
    public TextMeshProUGUI level;
    public TextMeshProUGUI count;
    public GameObject goEquipped;

    [Header("[ Upgrade ]")]
    public GameObject goProgressBase;
    public Image activeProgress;
    public AnimatedButton levelUpButton;
    public GameObject goIcon;
    public Image[] rarityStars;
    public Transform buttonPos;
    public GameObject goLevelUp;
    public GameObject goLevelUp_normal;
    public Image imgLevelup;
    public Animator levelUpAnimator;
    public GameObject goNewIcon;
    public GameObject newText;
   
    

    [Header("[ Ability Tip ]")]
    public GameObject goTip;
    public GameObject goAbility;

    [Header("[ ID ]")]
    public string creatureName;
    /// <summary>
    /// Sent as the SelectCreature payload when this card is pressed.
    /// </summary>
    public int index;


    [Header("[ Ability ]")]
    public UIPowerupIcon ability;
    public Image imgDuelAbility;

    UserCreature _creature;
    /// <summary>
    /// Stays false until LoadImages or ReloadInfo runs with a creature, so an early press opens the
    /// unlock popup.
    /// </summary>
    bool _unlocked;

    GameObject _objLockAbility;

    void Start()
    {
        _creature = AccountManager.CurrentUser.GetCreature(creatureName);
        LoadImages();

    }

    /// <summary>
    /// Unity's null check also skips objects that are unassigned or already destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (iconGem != null)
            Destroy(iconGem.gameObject);
        if (count != null)
            Destroy(count.gameObject);
        if (level != null)
            Destroy(level.gameObject);
        if (goTip != null)
        {
            Destroy(goTip);
        }
        if (goAbility != null)
        {
            Destroy(goAbility);
        }

    }

    /// <summary>
    /// If called before Start runs, Start afterwards replaces _creature with the lookup by
    /// creatureName.
    /// </summary>
    public void SetCreature(UserCreature uCreature)
    {
        _creature = uCreature;
        LoadImages();
        ReloadInfo();
    }

    public void ReloadInfo()
    {
        if (_creature == null)
            return;

        if (_creature.isNew)
        {
            goNewIcon.SetActive(true);
            newText.SetActive(true);
        }
        else
        {
            goNewIcon.SetActive(false);
            newText.SetActive(false);
        }

        // Star i shows when i is at most rarity, so rarity 0 shows one star and rarity 2 shows
        // three; rarityStars needs at least five entries.
        for(int i = 0; i<5; i++)
        {
            if (i <= _creature.rarity)
            {
                rarityStars[i].gameObject.SetActive(true);
            }
            else
            {
                rarityStars[i].gameObject.SetActive(false);
            }
        }

        if(_creature.cData.is_pvp == 1)
        {
            imgDuelAbility.gameObject.SetActive(true);
        }
        else
        {
            imgDuelAbility.gameObject.SetActive(false);
        }

        level.text = _creature.level.ToString();
        // Starts disabled and is only enabled below when both the card count and the gold suffice.
        levelUpButton.interactable = false;

        // Levels below 13 show count/limit progress; level 13 and above show MAX with a full bar.
        if(_creature.level<13)
        {
            int limit = UpgradeData.GetNextCostCard(_creature.level);
            int goldNeed = UpgradeData.GetNextCostGold(_creature.level);
            count.text = string.Format("{0}/{1}", _creature.count, limit);

            // Example: 12 cards against a limit of 10 shows 12/10 and the level-up art; enabling
            // also needs gold strictly greater than goldNeed, so gold exactly equal leaves the
            // button off.
            if (_creature.count >= limit)
            {
                goLevelUp.SetActive(true);
                if (AccountManager.CurrentUser.CurrentGold > goldNeed)
                {
                    levelUpButton.interactable = true;
                    levelUpAnimator.SetTrigger("Jump");
                }
                else
                {
                    // Only stops the jump animation when it is currently playing on layer 0.
                    if (levelUpAnimator.GetCurrentAnimatorStateInfo(0).IsName("Jump"))
                    {
                        levelUpAnimator.SetTrigger("Stop");
                    }
                }


                goLevelUp_normal.SetActive(false);

                activeProgress.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_active").sprite;
            }
            else
            {
                goLevelUp.SetActive(false);
                goLevelUp_normal.SetActive(true);
                activeProgress.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_base").sprite;
            }

            // Fill is count over limit, e.g. 5 of 10 gives 0.5; Image clamps values above 1.
            activeProgress.fillAmount = _creature.count / (float)limit;
        }
        else
        {
            count.text = string.Format("<color=#29F6FFFF>MAX</color>");

            activeProgress.fillAmount = 1;
            goLevelUp.SetActive(false);
            goLevelUp_normal.SetActive(true);
        }
        

        // Reaching the required stage is not enough for a level 1 creature with zero cards, which
        // stays locked, while any level above 1 or any held card unlocks it even below that stage.
        // Example: stage reached, level 1, count 0 gives locked; stage not reached, count 3 gives
        // unlocked.
        _unlocked = AccountManager.CurrentUser.PvEStageNo >= CreatureUnlockData.GetReqStageNo(_creature.name);
        if (_unlocked && _creature.level == 1 && _creature.count == 0)
        {
            _unlocked = false;
        }
        else
        {
            if (_creature.level > 1 || _creature.count > 0)
            {
                _unlocked = true;
            }
        }
        // Locked cards get the gray material on every listed image; setting null restores the
        // default material for unlocked ones.
        if (!_unlocked)
        {
            avatar.material = Configure.Instance.grayMaterial;
            goProgressBase.GetComponent<Image>().material = Configure.Instance.grayMaterial;
            ability.iconBG.material = Configure.Instance.grayMaterial;
            ability.icon.material = Configure.Instance.grayMaterial;
            iconGem.material = Configure.Instance.grayMaterial;
            bg.material = Configure.Instance.grayMaterial;
            imgLevelup.material = Configure.Instance.grayMaterial;

            foreach(Image img in rarityStars)
            {
                img.material = Configure.Instance.grayMaterial;
            }

            imgDuelAbility.material = Configure.Instance.grayMaterial;
        }
        else
        {
            avatar.material = null;
            goProgressBase.GetComponent<Image>().material = null;
            ability.iconBG.material = null;
            ability.icon.material = null;
            bg.material = null;
            iconGem.material = null;
            imgLevelup.material = null;

            foreach (Image img in rarityStars)
            {
                img.material = null;
            }

            imgDuelAbility.material = null;
        }
    }

    /// <summary>
    /// Repeats the unlock rule from ReloadInfo but only grays the avatar; the other images wait for
    /// ReloadInfo.
    /// </summary>
    void LoadImages()
    {
        if (_creature == null)
            return;

        // The icon path must name a resource with a SpriteRenderer, whose sprite becomes the
        // avatar.
        var prefab = Resources.Load<SpriteRenderer>(_creature.cData.icon);
        avatar.sprite = prefab.sprite;

        // When no sprite maps to the type, the gem keeps whatever sprite it already had.
        var icon = Configure.DataToSprite(_creature.cData.type);
        if (icon != null)
        {
            iconGem.overrideSprite = icon;
        }

        _unlocked = AccountManager.CurrentUser.PvEStageNo >= CreatureUnlockData.GetReqStageNo(_creature.name);

        if (_unlocked && _creature.level == 1 && _creature.count == 0)
        {
            _unlocked = false;
        }
        else
        {
            if (_creature.level > 1 || _creature.count > 0)
            {
                _unlocked = true;
            }
        }

        if (!_unlocked)
        {
            avatar.material = Configure.Instance.grayMaterial;
        }
        else
        {
            avatar.material = null;
        }

        // With no power-up for the active id, the ability widget keeps its previous name and
        // icons.
        var power = PowerUpData.Get(_creature.cData.active);
        if (power != null)
        {
            var imgBg = Resources.Load<Image>(power.iconBg);
            var imgs = Resources.Load<Image>(power.iconSymbol);

            ability.powerupName = power.name;

            // Missing art hides that image rather than leaving an earlier sprite visible.
            if (imgBg == null)
            {
                ability.iconBG.enabled = false;
            }
            else
            {
                ability.iconBG.enabled = true;
                ability.iconBG.overrideSprite = imgBg.sprite;
            }

            if (imgs == null)
            {
                ability.icon.enabled = false;
            }
            else
            {
                ability.icon.enabled = true;
                ability.icon.overrideSprite = imgs.sprite;
            }
        }
    }
    public void OnPressed()
    {

        if (!_unlocked)
        {
            BasePopup<CreatureUnlockPopup>.Open();

        }
        else
        {
            // Equips only when a team slot is selected for equipping and this card is not shown as
            // equipped; then whichever team, creature and lobby views exist reload and the scroll
            // moves to the team section.
            if (UITeamSlot.SelectedEquip != null && !goEquipped.activeInHierarchy)
            {
                AccountManager.CurrentUser.EquipCreature(creatureName);

                if (SceneSingleton<UIMyTeam>.Instance != null)
                    SceneSingleton<UIMyTeam>.Instance.Reload();
                if (SceneSingleton<UICreatures>.Instance != null)
                    SceneSingleton<UICreatures>.Instance.Reload();
                if (SceneSingleton<LobbyStage>.Instance != null)
                    SceneSingleton<LobbyStage>.Instance.Reload();
                SceneSingleton<UITeamScroll>.Instance.MoveTeamSection();

            }

            else
            {
                // Any other press on an unlocked card, including an already equipped one, just
                // selects it by index.
                UnityEventManager.TriggerIntEvent("SelectCreature", index);
            }
        }
    }

    public void OnUpgradePressed()
    {
        // Page input stays disabled until the popup's callback in RunOpenUpgrade re-enables it.
        UnityEventManager.TriggerBoolEvent("PageEnable", false);
        StartCoroutine(RunOpenUpgrade());
    }

    IEnumerator RunOpenUpgrade()
    {
        yield return new WaitForSeconds(0.1f);
        // Looks the creature up again by creatureName instead of using _creature.
        var c = AccountManager.CurrentUser.GetCreature(creatureName);
        /* 용병 업그레이드 상세 팝업 open */
        CreaturePopup.Open(c.name, delegate
        {
            UnityEventManager.TriggerBoolEvent("PageEnable", true);
        });
    }
}
