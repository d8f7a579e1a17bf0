/*
 * Lets a vertical shop ScrollRect sit inside a horizontal page scroller. A drag that begins more
 * horizontal than vertical disables the shop scroll and forwards its begin, drag and end events to
 * both the page ScrollRect and the PageScrollSnap. On init the chest section shows as unlocked
 * once the PvE stage number reaches 15.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;


[RequireComponent(typeof(ScrollRect))]
public class UIShopScroll : SceneSingleton<UIShopScroll>, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    public PageScrollSnap pageScroll;
    public GameObject goUnlockChests;
    public GameObject goLockChests;
    public GameObject goUnlockGems;
    public GameObject goLockGems;
    public GameObject goUnlockGolds;
    public GameObject goLockGolds;

    /// <summary>
    /// Cached in OnInit; _pageScroll belongs to the page scroller, _shopScroll to this object.
    /// </summary>
    private ScrollRect _pageScroll;
    private ScrollRect _shopScroll;

    // Caching
    private bool scrollPage = false;

    protected override void OnInit()
    {
        base.OnInit();
        _pageScroll = pageScroll.GetComponent<ScrollRect>();
        _shopScroll = GetComponent<ScrollRect>();

        // Only the chest lock is decided here; the gem and gold lock objects are not changed by
        // this class.
        if (AccountManager.CurrentUser.PvEStageNo >= 15)
        {
            goUnlockChests.SetActive(true);
            goLockChests.SetActive(false);
        }
        else
        {
            goUnlockChests.SetActive(false);
            goLockChests.SetActive(true);
        }
    }

    public void ScrollGold()
    {
        // A ScrollRect's vertical normalized position runs from 0 at the bottom to 1 at the top,
        // so ScrollGem's 0.5 is the middle.
        _shopScroll.verticalNormalizedPosition = 0;
    }

    public void ScrollGem()
    {
        _shopScroll.verticalNormalizedPosition = 0.5f;
    }

    // ------------------------------------------------------------

    #region Implementation of IBeginDragHandler
    public void OnBeginDrag(PointerEventData eventData)
    {
        float dragDistX = Mathf.Abs(eventData.position.x - eventData.pressPosition.x);
        float dragDistY = Mathf.Abs(eventData.position.y - eventData.pressPosition.y);

        // Mostly vertical drags and exact ties are left to the shop ScrollRect itself.
        if (dragDistX > dragDistY)
        {
            scrollPage = true;
            // Disabling the shop scroll stops it from also moving vertically during a page swipe;
            // OnEndDrag enables it again.
            _shopScroll.enabled = false;
            _pageScroll.OnBeginDrag(eventData);
            pageScroll.OnBeginDrag(eventData);
        }
    }
    #endregion

    #region Implementation of IEndDragHandler
    public void OnEndDrag(PointerEventData eventData)
    {
        if (scrollPage == true)
        {
            scrollPage = false;
            _shopScroll.enabled = true;
            _pageScroll.OnEndDrag(eventData);
            pageScroll.OnEndDrag(eventData);
        }
    }
    #endregion

    #region Implementation of IDragHandler
    public void OnDrag(PointerEventData eventData)
    {
        if (scrollPage == true)
        {
            _pageScroll.OnDrag(eventData);
            pageScroll.OnDrag(eventData);
        }
    }
    #endregion
}
