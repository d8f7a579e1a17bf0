/*
 * Fills a team slot from a CreatureData: its icon, an HP total summed from the HPData layout named
 * by attack_layout, and its active power-up title and description. HPBarRate places the slot on a
 * shared HP bar, and SetKilled fades in the closed overlay.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UINewTeamSlot : MonoBehaviour
{
    public Image icon;
    public GameObject goClosed;
    public int hpPosition;
    public float baseHPRate;
    
    [Header("[ Ability ]")]
    public TextMeshProUGUI title;
    public TextMeshProUGUI desc;

    public const float HP_BAR_UNIT = 0.16667f;
    
    private CreatureData _cData;

    private int _currentHP;
    private int _totalHP;
    
    public float HPBarRate
    {
        get
        {
            // Each slot owns about one sixth of the bar, offset by hpPosition counted from 1. For
            // example, hpPosition 2 at full HP gives 0.16667 + 0.16667 = 0.33334.
            float rate = ((hpPosition - 1) * HP_BAR_UNIT) + (_currentHP * HP_BAR_UNIT / _totalHP);
            Debug.LogFormat("Rate {0}, Current {1}, Total {2}", rate, _currentHP, _totalHP);
            return rate;
        }
    }

    public void SetCreature(CreatureData pCreature, bool bLocal)
    {
        _cData = pCreature;
        // A null creature hides the slot and leaves every label and HP value as it was.
        if (_cData == null)
        {
            gameObject.SetActive(false);
            return;
        }
        
        SpriteRenderer sprCreature = Resources.Load<SpriteRenderer>(_cData.icon);
        if (sprCreature != null)
        {
            icon.overrideSprite = sprCreature.sprite;
        }   
        
        HPData hpIcon = HPData.Get(_cData.attack_layout);

        _currentHP = 0;
        for (int i = 0; i < hpIcon.layouts.Count; i++)
        {
            _currentHP += hpIcon.layouts[i];
        }

        // Current starts equal to total, so a freshly set slot reads as full.
        _totalHP = _currentHP;
        
        if (!string.IsNullOrEmpty(pCreature.active))
        {
            PowerUpData powerUp_passive_extract = PowerUpData.Get(pCreature.active);
            if (powerUp_passive_extract != null)
            {
                title.text = string.Format("{0}", powerUp_passive_extract.Title);
                desc.text = string.Format("{0}", powerUp_passive_extract.Desc);
            }
        }
    }
    
    public void SetKilled()
    {
        goClosed.transform.DOScale(Vector3.one * 1.0f, 0.3f).SetEase(Ease.OutExpo);
        goClosed.GetComponent<Image>().DOFade(1.0f, 0.3f).SetEase(Ease.OutExpo);
        goClosed.SetActive(true);
    }
}
