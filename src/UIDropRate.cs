/*
 * Shows a chest's drop-rate tip while the pointer is held down: enabling fills the tip for
 * chestName, pressing fades it in and dims the icon over 0.25 seconds, and releasing reverses
 * both.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class UIDropRate : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public string chestName;
    public UIDropRateTip tip;
    public Image icon;

    void OnEnable()
    {
        tip.SetDropRate(chestName);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        tip.canvasGroup.DOFade(1, 0.25f);
        icon.CrossFadeColor(Configure.DisabledColor, 0.25f, false, false);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        tip.canvasGroup.DOFade(0, 0.25f);
        icon.CrossFadeColor(Color.white, 0.25f, false, false);
    }
}
