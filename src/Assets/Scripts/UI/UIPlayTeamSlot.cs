/*
 * Shows one team member during play: its icon, an HP count that flashes on change and loops a
 * colour pulse at 3 or less, a closed overlay once the creature is killed, and a power-up tooltip
 * while the slot is pressed. SetCreature must run first, because the other methods read the
 * creature data and HP it stores.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class UIPlayTeamSlot : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Image icon;
    public TextMeshProUGUI txtHP;
    public Animator slotAnimator;
    public GameObject goHP;
    public GameObject goClosed;
    public int slotIndex;

    [Header("[ Tooltip ]")]
    public UIPowerupAllTip tip;
    
    private int _currentHP;
    private CreatureData _cData;
    private object _hpTween;

    private int _initialDisplayHP;

    public string CoinResource
    {
        get
        {
            if (_cData != null)
            {
                return _cData.coin;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// HP is the sum of the layout entries for the creature's attack_layout; for example, entries
    /// 2, 2 and 1 give x5. A non-local slot starts at x0 and counts up through OnHPAdded until
    /// OnHPAllAdded snaps it to the real value.
    /// </summary>
    public void SetCreature(CreatureData pCreature, bool bLocal)
    {
        _cData = pCreature;
        // With no creature, the slot is hidden and nothing else is set.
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

        if (bLocal)
        {
            _initialDisplayHP = _currentHP;
        }
        else
        {
            _initialDisplayHP = 0;
        }

        txtHP.text = string.Format("x{0}", _initialDisplayHP);
    }

    public void SetKilled()
    {
        goHP.SetActive(false);
        goClosed.transform.DOScale(Vector3.one * 1.0f, 0.3f).SetEase(Ease.OutExpo);
        goClosed.GetComponent<Image>().DOFade(1.0f, 0.3f).SetEase(Ease.OutExpo);
        goClosed.SetActive(true);
 
        DOTween.Kill(_hpTween);
        _hpTween = null;
    }
    
    /// <summary>
    /// Returns false when the value is unchanged. While the low-HP loop is running, it returns
    /// after the bounce and leaves the text as it is.
    /// </summary>
    public bool OnHPUpdated(int updatedHp)
    {
        if (_currentHP == updatedHp)
        {
            return false;
        }

        _currentHP = updatedHp;
        if (slotAnimator != null)
        {
            slotAnimator.SetTrigger("Bounce");
        }

        if (_hpTween != null && DOTween.IsTweening(_hpTween))
        {           
            return true;
        }
        
        if (_currentHP <= 3)
        {
            txtHP.text = string.Format("x{0}", _currentHP);
            txtHP.color = Color.white;
            // The tween's id is this slot, so _hpTween holds the slot itself. IsTweening here and
            // Kill in SetKilled find the loop through that id.
            _hpTween = txtHP.DOColor(new Color(1.0f, 0.55f, 0.48f), 0.5f).SetLoops(-1, LoopType.Yoyo).SetId(this).id;
        }
        else
        {
            // Above 3, the text fades toward the same red over 0.2 s, takes the new value, then
            // fades back to white.
            txtHP.DOColor(new Color(1.0f, 0.55f, 0.48f), 0.2f).OnComplete(() =>
            {
                txtHP.text = string.Format("x{0}", _currentHP);
                txtHP.DOColor(Color.white, 0.2f);
            });            
        }
        
        return true;
    }

    public void OnHPAdded()
    {        
        _initialDisplayHP += 1;
        txtHP.text = string.Format("x{0}", _initialDisplayHP);
    }

    public void OnHPAllAdded()
    {
        _initialDisplayHP = _currentHP;
        txtHP.text = string.Format("x{0}", _initialDisplayHP);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        tip.SetPowerup(_cData);
        tip.canvasGroup.DOFade(1.0f, 0.25f);
        icon.CrossFadeColor(Configure.DisabledColor, 0.25f, false, false);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        tip.canvasGroup.DOFade(0, 0.25f);
        icon.CrossFadeColor(Color.white, 0.25f, false, false);        
    }
}
