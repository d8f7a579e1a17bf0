/*
 * Fills one row that shows a stat changing from a previous value to a new one. SetInfo loads the
 * type icon and optional background by name through CachedResources; when the item carries a gem
 * type, the charge group shows that sprite and the type icon is hidden, otherwise the reverse.
 * ReloadInfo toggles the charge group by whether chargeGemType is assigned.
 */
using System;
using Stores;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;


public class UIUpgradeChangeItem : MonoBehaviour
{
    public Image upgradeType;
    public Image iconBg;
    public Image chargeGemType;
    public TextMeshProUGUI prevValue;
    public TextMeshProUGUI newValue;

    public GameObject goCharge;
    public GameObject goIconBg;

    void ReloadInfo()
    {
        if (chargeGemType == null)
        {
            goCharge.SetActive(false);
        }
        else
        {
            goCharge.SetActive(true);
        }
    }

    public void SetInfo(ChangeItem item)
    {
        Debug.Log("ITEM :" + item);
        Debug.Log("Icon Type :" + item.iconName);
        upgradeType.overrideSprite = CachedResources.Load<Image>(item.iconName).sprite;
        // The background group is shown only when the item names a background.
        if (item.iconBg != null )
        {
            Debug.Log(item.iconBg);
            iconBg.overrideSprite = CachedResources.Load<Image>(item.iconBg).sprite;
            goIconBg.SetActive(true);
        }
        else
        {
            goIconBg.SetActive(false);
        }
        if (item.gemType != null)
        {
            // Gem type and type icon are exclusive: a set gem type disables upgradeType even
            // though its sprite was just assigned above.
            Sprite iconSprite = Configure.DataToSprite(item.gemType);
            chargeGemType.overrideSprite = iconSprite;

            goCharge.SetActive(true);
            upgradeType.enabled = false;
        }
        else
        {
            goCharge.SetActive(false);
            upgradeType.enabled = true;
        }
        prevValue.text = item.prevValue;
        newValue.text = item.newValue;
    }

}
