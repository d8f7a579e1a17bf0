/*
 * A press-and-hold powerup icon that, while held, fills and fades in a shared tip panel and dims
 * the icon, then fades the tip out and restores the icon on release. HideAll and ShowAll switch
 * the icon and its background instantly, while Grow and Shrink tween their scale. A private flag
 * blocks the tip while the icon is hidden: HideAll sets it (including when a Shrink tween
 * completes), and ShowAll and Grow clear it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class UIPowerupIcon : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public string powerupName;

    public Image iconBG;
    public Image icon;
    public UIPowerupTip tip;

    public int type;
    public bool isLocked;
    private bool _lockTip;

    #region Implementation of IPointerDownHandler
    public void OnPointerDown(PointerEventData eventData)
    {
        // Only the press is blocked while hidden; OnPointerUp has no such check and still fades
        // the tip out.
        if (_lockTip)
        {
            return;
        }
        tip.SetPowerup(powerupName, type, isLocked);
        tip.canvasGroup.DOFade(1f, 0.25f);
        icon.CrossFadeColor(Configure.DisabledColor, 0.25f, false, false);
    }
    #endregion

    #region Implementation of IPointerUpHandler
    public void OnPointerUp(PointerEventData eventData)
    {
        tip.canvasGroup.DOFade(0f, 0.25f);
        icon.CrossFadeColor(Color.white, 0.25f, false, false);
    }
    #endregion
    public void HideAll()
    {
        _lockTip = true;
        // Scale is reset to zero so a later Grow tweens up from nothing rather than from its last
        // size.
        icon.transform.localScale = Vector3.zero;
        iconBG.transform.localScale = Vector3.zero;
        icon.gameObject.SetActive(false);
        iconBG.gameObject.SetActive(false);
    }

    public void ShowAll()
    {
        _lockTip = false;
        icon.transform.localScale = Vector3.one;
        iconBG.transform.localScale = Vector3.one;
        icon.gameObject.SetActive(true);
        iconBG.gameObject.SetActive(true);
    }

    public void Grow(float scale, float duration, Ease ease, float delay = 0f)
    {
        // The icon is activated and unlocked before the tween starts, so it can be pressed while
        // it is still growing.
        icon.gameObject.SetActive(true);
        iconBG.gameObject.SetActive(true);
        _lockTip = false;
        icon.transform.DOScale(scale, duration).SetDelay(delay).SetEase(ease);
        iconBG.transform.DOScale(scale, duration).SetDelay(delay).SetEase(ease);
    }

    public void Shrink(float scale, float duration, Ease ease, float delay = 0f)
    {
        icon.transform.DOScale(scale, duration).SetDelay(delay).SetEase(ease);
        // Both tweens share the same duration and delay, so one completion callback on the
        // background is enough; HideAll then zeroes the scale whatever target was passed.
        iconBG.transform.DOScale(scale, duration).SetDelay(delay).SetEase(ease).OnComplete(HideAll);
    }
}
