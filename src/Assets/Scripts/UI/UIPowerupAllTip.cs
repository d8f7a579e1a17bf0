/*
 * Fills the active and passive power-up labels from the names in cData.active and cData.passive.
 */
using UnityEngine;
using TMPro;

public class UIPowerupAllTip : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public TextMeshProUGUI titleActive;
    public TextMeshProUGUI descActive;

    public TextMeshProUGUI titlePassive;
    public TextMeshProUGUI descPassive;

    public GameObject goActive;
    public GameObject goPassive;

    public void SetPowerup(CreatureData cData)
    {
        PowerUpData powerUp_active = PowerUpData.Get(cData.active);
        if (powerUp_active != null)
        {
            // Looks the entry up a second time by its own name. Text is written only when both
            // lookups are non-null; otherwise the labels keep their previous text.
            PowerUpData powerUp_active_extract = PowerUpData.Get(powerUp_active.name);
            if (powerUp_active_extract != null)
            {
                titleActive.text = powerUp_active_extract.Title;
                descActive.text = powerUp_active_extract.Desc;
            }
        }

        // The passive half runs independently of the active half.
        PowerUpData powerUp_passive = PowerUpData.Get(cData.passive);
        if (powerUp_passive != null)
        {
            PowerUpData powerUp_passive_extract = PowerUpData.Get(powerUp_passive.name);
            if (powerUp_passive_extract != null)
            {
                titlePassive.text = powerUp_passive_extract.Title;
                descPassive.text = powerUp_passive_extract.Desc;
            }
        }
    }    
}
