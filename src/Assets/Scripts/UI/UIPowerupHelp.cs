/*
 * While pressed, fades in every tip's canvas group and dims the icon and its label to
 * Configure.DisabledColor. Releasing fades the tips out and restores white, with both directions
 * taking 0.25s.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class UIPowerupHelp : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Image icon;
    public Text iconText;

    public UIPowerupTip[] tips;

    public void OnPointerDown(PointerEventData eventData)
    {
        foreach (UIPowerupTip tip in tips)
        {
            tip.canvasGroup.DOFade(1.0f, 0.25f);
        }
        icon.CrossFadeColor(Configure.DisabledColor, 0.25f, false, false);
        iconText.CrossFadeColor(Configure.DisabledColor, 0.25f, false, false);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        foreach (UIPowerupTip tip in tips)
        {
            tip.canvasGroup.DOFade(0, 0.25f);
        }
        // CrossFadeColor sets a tint, so fading back to white removes the dimming.
        icon.CrossFadeColor(Color.white, 0.25f, false, false);
        iconText.CrossFadeColor(Color.white, 0.25f, false, false);     
    }
}
