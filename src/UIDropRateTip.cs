/*
 * Fills a drop-rate panel from the chest data found by chestName, showing a rarity icon and
 * percentage only for rarities with a positive rate; an unknown chest leaves the panel unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

public class UIDropRateTip : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public Image[] rarityIcon;
    public TextMeshProUGUI[] dropRate;

    public void SetDropRate(string chestName)
    {
        var chest = ChestData.Get(chestName);

        if (chest != null)
        {
            // Covers indices 0 to 5, so rarity, rarityIcon and dropRate each need six entries; the
            // {0:#%} format multiplies by 100, so 0.25 shows 25%.
            for (int i = 0; i <= 5; i++)
            {
                if (chest.rarity[i] > 0)
                {
                    rarityIcon[i].gameObject.SetActive(true);
                    dropRate[i].enabled = true;
                    dropRate[i].text = string.Format("{0:#%}", chest.rarity[i]);
                }
                else
                {
                    rarityIcon[i].gameObject.SetActive(false);
                    dropRate[i].enabled = false;
                }
            }
        }
    }
}
