/*
 * Fills one row of the gacha result list for a creature, gold or gem reward. Through bLevUp it
 * reports whether the creature now has enough cards to level up. For an owned creature below level
 * 13, the card count and the next cost from UpgradeData drive the progress bar, its sprite and the
 * level-up markers. At level 13 or above the row shows the max label instead. Gold and gem rows
 * hide the status area and use fixed icons and names.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIGachaResultItem : MonoBehaviour
{
    public Image rewardIcon;
    public TextMeshProUGUI rewardName;
    public TextMeshProUGUI rewardCount;
    public GameObject goStatus;
    [Header("[ Qty & Lv]")]
    public GameObject goProgressBase;
    public Image activeProgress;
    public GameObject goLevelUp_normal;
    public GameObject goLevelUp;
    public TextMeshProUGUI count;
    public Animator levelUpAnimator;

    public void SetInfo(GachaResult type, GachaCreature gCreature, int getCount, out bool bLevUp)
    {
        // The level-up marker and bLevUp are reset first, and bLevUp only becomes true in the
        // branch where enough cards are owned.
        goLevelUp.SetActive(false);
        bLevUp = false;
        if (type == GachaResult.Creature)
        {
            if (gCreature != null)
            {
                // The icon is loaded as a SpriteRenderer prefab, and its sprite is used as the
                // override.
                SpriteRenderer iconSprite = Resources.Load<SpriteRenderer>(gCreature.cData.icon);
                rewardIcon.overrideSprite = iconSprite.sprite;
                rewardName.text = gCreature.cData.Title;
                rewardCount.text = string.Format("x{0}", getCount);

                UserCreature user = AccountManager.CurrentUser.GetCreature(gCreature.name);
                if (user != null)
                {
                    // Levels 13 and above are treated as max and skip the cost lookup.
                    if (user.level < 13)
                    {
                        int cost = UpgradeData.GetNextCostCard(user.level);
                        int goldcost = UpgradeData.GetNextCostGold(user.level);
                        count.text = string.Format("{0}/{1}", user.count, cost);
                        if (user.count >= cost)
                        {
                            goLevelUp.SetActive(true);
                            //check animation
                            if (AccountManager.CurrentUser.CurrentGold > goldcost)
                            {
                                // Jump is triggered only when gold strictly exceeds the gold cost;
                                // otherwise a running Jump is stopped. Neither trigger is sent
                                // while the animator is inactive in the hierarchy.
                                if (levelUpAnimator.gameObject.activeInHierarchy)
                                {
                                    levelUpAnimator.SetTrigger("Jump");
                                }
                            }
                            else
                            {
                                if (levelUpAnimator.gameObject.activeInHierarchy)
                                {
                                    if (levelUpAnimator.GetCurrentAnimatorStateInfo(0).IsName("Jump"))
                                    {
                                        levelUpAnimator.SetTrigger("Stop");
                                    }
                                }
                            }
                            goLevelUp_normal.SetActive(false);
                            Image barSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_active");
                            activeProgress.overrideSprite = barSprite.sprite;
                            bLevUp = true;
                        }
                        else
                        {
                            goLevelUp.SetActive(false);
                            goLevelUp_normal.SetActive(true);
                            Image barSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_base");
                            activeProgress.overrideSprite = barSprite.sprite;
                        }
                        // The fill is owned cards over cost, so 6 of 10 gives 0.6. Owning more
                        // than the cost exceeds 1, and Image clamps that to full.
                        activeProgress.fillAmount = (float)user.count / cost;
                    }
                    else
                    {
                        count.text = LocalizationData.Get("LABEL_MAX");
                        goLevelUp.SetActive(false);
                        goLevelUp_normal.SetActive(true);
                    }
                }
                else
                {
                    // A creature the user doesn't own yet shows no progress area.
                    goStatus.SetActive(false);
                }
            }
        }
        else if (type == GachaResult.Gold)
        {
            goStatus.SetActive(false);
            Image rewardSprite = Resources.Load<Image>("Prefabs/Sprites/UI/gacha_gold");
            rewardIcon.overrideSprite = rewardSprite.sprite;
            rewardName.text = "Gold";
            rewardCount.text = string.Format("x{0}", getCount);
        }
        else if(type == GachaResult.Gem)
        {
            goStatus.SetActive(false);
            Image rewardSprite = Resources.Load<Image>("Prefabs/Sprites/UI/gacha_gem");
            rewardIcon.overrideSprite = rewardSprite.sprite;
            rewardName.text = "Gem";
            rewardCount.text = string.Format("x{0}", getCount);
        }
    }
}
