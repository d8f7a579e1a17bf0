/*
 * Grows the button while pressed and shrinks it back on release, invoking onPressDrag once per
 * press on the first drag.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class UIDragButton : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
{
    bool swaponce = false;
    
    public UnityEvent onPressDrag = new UnityEvent();

    public void OnDrag(PointerEventData eventData)
    {
        if (!swaponce)
        {
            swaponce = true;
            onPressDrag.Invoke();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        swaponce = false;
        transform.DOScale(Vector3.one * Singleton<Configure>.Instance.swapGrowScale, Singleton<Configure>.Instance.swapTime).SetId(this);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // The grow tween is killed by its id before shrinking, so the two scale tweens never run
        // at once.
        DOTween.Kill(this);
        transform.DOScale(Vector3.one, Singleton<Configure>.Instance.swapTime);
    }
}
