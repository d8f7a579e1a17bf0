/*
 * Handles presses on an empty chest slot: while held it shows the tutorial slot tip if that tip is
 * active in the hierarchy, otherwise fades the regular tooltip in over 0.25 s, and dims the slot
 * label; releasing reverses both.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIGachaEmpty : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
{
    public TextMeshProUGUI slotText;

    public UIGachaEmptyTip tip;

    public SlotFTUETip ftueSlotTip;

    public void Start()
    {
        slotText.text = LocalizationData.Get("TEXT_EMPTY_CHEST_SLOT");
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (ftueSlotTip.gameObject.activeInHierarchy)
        {
            ftueSlotTip.ShowSlotFTUE();
        }
        else
        {
            tip.canvasGroup.DOFade(1f, 0.25f);
        }

        slotText.CrossFadeColor(Configure.DisabledColor, 0.25f, false, false);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (ftueSlotTip.gameObject.activeInHierarchy)
        {
            ftueSlotTip.HideSlotFTUE();
        }
        else 
        {
            tip.canvasGroup.DOFade(0f, 0.25f);
        }

        slotText.CrossFadeColor(Color.white, 0.25f, false, false);
    }
}
