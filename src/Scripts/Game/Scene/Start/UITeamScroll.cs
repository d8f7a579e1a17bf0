/*
 * Runs a vertical team ScrollRect whose content is built from stacked sections in resizingRects,
 * and hands horizontal drags to the enclosing page scroller, disabling its own scroll until the
 * drag ends. UpdateScrollRect sets the content height to the sum of the section heights.
 * MoveCreatureSection and MoveTeamSection animate the content to a section with DOTween over 0.5
 * s, and any drag closes an open ContextMenuPopup.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;


[RequireComponent(typeof(ScrollRect))]
public class UITeamScroll : SceneSingleton<UITeamScroll>, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    public PageScrollSnap pageScroll;

    [Header("Whole Rect")]
    public RectTransform myRect;

    [Header("Child Rects")]
    public RectTransform[] resizingRects;
    public GameObject goArrows;

    private ScrollRect _pageScroll;
    private ScrollRect _teamScroll;

    // Caching
    private Boolean scrollPage = false;

    /// <summary>
    /// Reads the second section's anchored y, so resizingRects needs at least two entries.
    /// </summary>
    public Single FolderingY
    {
        get
        {
            return resizingRects[1].anchoredPosition.y;
        }
    }

    protected override void OnInit()
    {
        base.OnInit();

        _pageScroll = pageScroll.GetComponent<ScrollRect>();
        _teamScroll = GetComponent<ScrollRect>();
    }

    #region Implementation of IBeginDragHandler
    public void OnBeginDrag(PointerEventData eventData)
    {
        float dragDistX = Mathf.Abs(eventData.position.x - eventData.pressPosition.x);
        float dragDistY = Mathf.Abs(eventData.position.y - eventData.pressPosition.y);

        if (dragDistX > dragDistY)
        {
            scrollPage = true;
            _teamScroll.enabled = false;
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
            _teamScroll.enabled = true;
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

        // 드래그하면 캐릭간에 간격 이동 팝업 제거
        if (BasePopup<ContextMenuPopup>.IsOpen == true)
            BasePopup<ContextMenuPopup>.Close();
    }
    #endregion

    public void UpdateScrollRect()
    {
        float resizingFull = 0;
        for (int i = 0; i < resizingRects.Length; i++)
        {
            resizingFull += resizingRects[i].sizeDelta.y;
        }

        // The width part of sizeDelta is set to 0; e.g. sections 400, 600 and 300 high give a
        // content height of 1300.
        _teamScroll.content.sizeDelta = Vector2.up * (resizingFull);
    }

    /// <summary>
    /// 캐릭터 세션 위로 올려주는 함수
    /// </summary>
    /// <param name="bScroll"></param>
    public void MoveCreatureSection(Boolean bScroll = true)
    {
        Single fLimitY = 0;

        // With the creature list scrolled up the target is the end of the first section, otherwise
        // the end of the first two.
        if (UICreatures.Instance.IsScrollUp == true)
        {
            fLimitY = resizingRects[0].sizeDelta.y;
        }
        else
        {
            fLimitY = resizingRects[0].sizeDelta.y + resizingRects[1].sizeDelta.y;
        }

        // Clamps the target to the largest reachable offset, content height minus myRect's height;
        // e.g. content 1300 and height 800 cap the target y at 500.
        Single fLimit = _teamScroll.content.sizeDelta.y - myRect.rect.height;
        if (fLimit < fLimitY)
        {
            fLimitY = fLimit;
        }

        _teamScroll.content.DOAnchorPosY(fLimitY, 0.5f);
    }

    /// <summary>
    /// 오브젝트 인벤 세션 위로 올려주는 함수
    /// </summary>
    public void MoveTeamSection()
    {
        // Tweens to normalized position 1, the top of the content.
        _teamScroll.DOVerticalNormalizedPos(1.0f, 0.5f);
    }
}
