/*
 * Sends presses to the AnimatedButton when it exists and is interactable. Otherwise it shows the
 * tip for powerupName while held and dims the icon.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPowerupTipButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public string powerupName;
    
    public Image icon;
    public AnimatedButton button;
    public UIPowerupTip tip;
    
    public int type;
    public bool isLocked;
    
    public void OnPointerDown(PointerEventData eventData)
    {
        if (button != null && button.interactable)
        {
            button.OnPointerDown(eventData);
        }
        else
        {
            // The tip is refilled from powerupName, type and isLocked on every press, before it
            // fades in.
            tip.SetPowerup(powerupName, type, isLocked);
            tip.canvasGroup.DOFade(1.0f, 0.25f);
            icon.CrossFadeColor(Configure.DisabledColor, 0.25f, false, false);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (button != null && button.interactable)
        {
            button.OnPointerUp(eventData);
        }
        else
        {
            // Undoes the press: fades the tip out and returns the icon tint to white.
            tip.canvasGroup.DOFade(0, 0.25f);
            icon.CrossFadeColor(Color.white, 0.25f, false, false);        
        }
    }
}
