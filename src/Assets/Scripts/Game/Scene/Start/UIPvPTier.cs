/*
 * Fills the labels of one PvP tier row from a PvPData record: the arena name, a localized title,
 * the required medal count and the chest reward bonus.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using SimpleJSON;

public class UIPvPTier : MonoBehaviour
{
    public TextMeshProUGUI arena;
    public TextMeshProUGUI title;
    public TextMeshProUGUI medal;
    public TextMeshProUGUI reward;
    public TextMeshProUGUI zapmax;

    public GameObject fxNewParticle;

    private PvPData _pvpData;

    public void SetInfo(PvPData pData)
    {
        _pvpData = pData;

        arena.text = pData.Title;
        title.text = LocalizationData.Get(pData.title);

        // A rank_req of zero shows fixed "None" and "No Bonus" text; otherwise rank_req 300 and
        // bonus_reward 20 give "300+" and "20% more rewards from Chests".
        if (pData.rank_req == 0)
        {
            medal.text = String.Format("None");
            reward.text = String.Format("No Bonus");
        }
        else
        {
            medal.text = String.Format("{0}+", pData.rank_req);
            reward.text = String.Format("{0}% more rewards from Chests", pData.bonus_reward);
        }
    }

    public void OnMapPressed()
    {
    }
}
