/*
 * Fills the PvP tier widgets in order from PvPData, stopping when either runs out, scrolls to the
 * current tier's preset position, and plays the new-tier particle on that tier only when opened
 * through OpenNew; OnClose clears that flag.
 */
using System;
using UnityEngine;
using TMPro;
using System.Collections.Generic;

public class PvPPopup : BasePopup<PvPPopup>
{
    public UIPvPTier[] pvpTiers;
    public RectTransform rtContents;
    /// <summary>
    /// Scroll offset for each tier, indexed like pvpTiers.
    /// </summary>
    public float[] contentPos;

    public bool bOpenNew;

    public static void OpenNew(OnPopupClose callback = null)
    {
        _popup.bOpenNew = true;
        _popup.OpenPopup(callback);
    }

    protected override void OnOpen()
    {
        List<PvPData> pvpIndex = PvPData.GetAll();
        
        for(int i = 0; i < pvpTiers.Length; i++)
        {
            if (i >= pvpIndex.Count)
            {
                break;
            }
            PvPData data = pvpIndex[i];
            pvpTiers[i].SetInfo(data);
            if (data == PvPData.Current)
            {
                rtContents.anchoredPosition = new Vector2(0, contentPos[i]);
                if (bOpenNew)
                {
                    pvpTiers[i].fxNewParticle.SetActive(true);
                }
                else { pvpTiers[i].fxNewParticle.SetActive(false); }
            }
            else { pvpTiers[i].fxNewParticle.SetActive(false); }
        }
    }

    protected override void OnClose()
    {
        base.OnClose();
        bOpenNew = false;
    }
}
