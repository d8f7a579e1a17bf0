/*
 * Shows one arena tier row from PvPData: medal icon, title, required medal count, chest bonus and
 * map icon. SetArenaInactive and SetArenaActive switch the row between a gray-material look and
 * its normal colours.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIArenaTierItem : MonoBehaviour
{
    public TextMeshProUGUI medal;
    public TextMeshProUGUI reward;
    public TextMeshProUGUI arenaRank;
    public Image arenaIcon;
    public Image arenaBacking;
    public Image chestIcon;
    public Image rewardBacking;
    public Image rankBacking;
    public Image medalIcon;
    public GameObject fxNewParticle;
    
    private PvPData _pvpData;

    public void SetInfo(PvPData pData)
    {
        _pvpData = pData;

        SpriteRenderer medalSprite = Resources.Load<SpriteRenderer>(pData.icon);
        medalIcon.sprite = medalSprite.sprite;
        arenaRank.text = string.Format("{0}", pData.Title);
        // A rank_req of zero shows localized "none" and "no bonus" labels. Otherwise rank_req 400
        // with bonus_reward 10 shows "400+" and "+10% " followed by the chest-rewards label.
        if (pData.rank_req == 0)
        {
            medal.text = LocalizationData.Get("LABEL_NONE");
            reward.text = LocalizationData.Get("LABEL_NO_BONUS");
        }
        else
        {
            medal.text = string.Format("{0}+" , pData.rank_req);
            reward.text = string.Format("+{0}% {1}" , pData.bonus_reward , LocalizationData.Get("LABEL_CHEST_REWARDS"));
        }

        SpriteRenderer mapSprite = CachedResources.Load<SpriteRenderer>(string.Format("Prefabs/UI/MapIcons/{0}", pData.map));
        // The map icon is only replaced when the lookup succeeds, so a failed load keeps the
        // previous sprite.
        if (mapSprite != null)
        {
            arenaIcon.sprite = mapSprite.sprite;
        }
    }

    public void SetArenaInactive()
    {
        arenaBacking.material = Singleton<Configure>.Instance.grayMaterial;
        rankBacking.material = Singleton<Configure>.Instance.grayMaterial;
        rewardBacking.material = Singleton<Configure>.Instance.grayMaterial;
        chestIcon.material = Singleton<Configure>.Instance.grayMaterial;
        arenaIcon.material = Singleton<Configure>.Instance.grayMaterial;
        medalIcon.material = Singleton<Configure>.Instance.grayMaterial;
        medal.color= Color.grey;
        reward.color = Color.grey;
        arenaRank.color = Color.grey;
    }

    public void SetArenaActive()
    {
        // Clearing the material returns each Image to its default look, and the text goes back to
        // fixed gold and white colours.
        arenaBacking.material = null;
        rankBacking.material = null;
        rewardBacking.material = null;
        chestIcon.material = null;
        arenaIcon.material = null;
        medalIcon.material = null;
        medal.color = new Color(1f, 0.898f, 0.373f);
        reward.color = Color.white;
        arenaRank.color = new Color(1f, 0.89f, 0f);
    }
}
