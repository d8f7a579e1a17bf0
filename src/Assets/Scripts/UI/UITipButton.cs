/*
 * Shows a slot tip while the button is held: pressing shows the tip and fades the icon to
 * Configure.DisabledColor over 0.25 seconds, and releasing hides it and fades the icon back to
 * white.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UITipButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [Header ("Button")]
    public Image                     icon;

    [Header ("Tip")]
    public CanvasGroup              tipCanvas;
    public SlotFTUETip              ftueSlotTip;

    public void OnPointerDown(PointerEventData eventData)
    {
        ftueSlotTip.ShowSlotFTUE();
        icon.CrossFadeColor(Configure.DisabledColor, 0.25f, false, false);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        ftueSlotTip.HideSlotFTUE();
        icon.CrossFadeColor(Color.white, 0.25f, false, false);
    }
}
