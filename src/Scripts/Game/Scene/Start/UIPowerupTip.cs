/*
 * Fills the tip panel for one powerup, looking up obstacle data or powerup data by name depending
 * on the type, then setting the locked banner, unlock level, title and description. UIPowerupIcon
 * calls SetPowerup and fades the canvas group, and SetPowerupTip writes text without any lookup.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class UIPowerupTip : MonoBehaviour
{
    public CanvasGroup canvasGroup;

    public GameObject goLocked;
    public TextMeshProUGUI locked;
    public TextMeshProUGUI title;
    public TextMeshProUGUI desc;

    public GameObject goActive;
    public GameObject goPassive;

    public void SetPowerup(string powerupName, int type, bool isLocked)
    {
        // The banner is toggled before the lookup, so when the name is not found the texts keep
        // whatever they held before.
        goLocked.SetActive(isLocked);

        // Any type other than Obstacle, cast to int, is looked up as a PowerUpData.
        if (type == (int) UIPowerupType.Obstacle) {
            ObstacleData data = ObstacleData.Get(powerupName);

            if (data != null) {

                // The unlock text is only rewritten when locked, because the banner is hidden
                // otherwise.
                if (isLocked) {
                    locked.text = String.Format("UNLOCKS AT LEVEL {0}", data.unlock_level);
                }

                title.text = String.Format("{0}", data.Title);
                desc.text = String.Format("{0}", data.Desc);
            } else {
                Debug.Log("odata is null");
            }


        } else {

            // Unlike the obstacle branch, a missing entry here leaves the texts unchanged without
            // logging anything.
            PowerUpData data = PowerUpData.Get(powerupName);

            if (data != null)
            {           
                if (isLocked) {
                    locked.text = String.Format("UNLOCKS AT LEVEL {0}", data.unlock_level);
                }

                title.text = String.Format("{0}", data.Title);
                desc.text = String.Format("{0}", data.Desc);
            }
        }

    }

    /// <summary>
    /// This leaves goLocked and the locked text as they were.
    /// </summary>
    public void SetPowerupTip(string strTitle, string strDesc)
    {
        title.text = strTitle;
        desc.text = strDesc;       
    }
}
