// Stand-in for the lobby's PageScrollSnap: pages are the children of its ScrollRect's content; a horizontal drag turns one page.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PageScrollSnap : MonoBehaviour
{
	public static int StartPage;

	private ScrollRect _scrollRect;
	private int _page;

	public bool Interactable { get; set; } = true;

	public float HorizontalNormalizedPosition { get { return PageCount > 1 ? _page / (float)(PageCount - 1) : 0f; } }

	private int PageCount { get { return _scrollRect != null && _scrollRect.content != null ? _scrollRect.content.childCount : 0; } }

	void Start()
	{
		_scrollRect = GetComponent<ScrollRect>();
		SetPage(StartPage);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
	}

	public void OnDrag(PointerEventData eventData)
	{
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		float dragX = eventData.position.x - eventData.pressPosition.x;
		if (Interactable && dragX != 0f)
			SetPage(_page + (dragX < 0f ? 1 : -1));
	}

	private void SetPage(int page)
	{
		_page = PageCount > 0 ? Mathf.Clamp(page, 0, PageCount - 1) : page;
		if (_scrollRect != null)
			_scrollRect.horizontalNormalizedPosition = HorizontalNormalizedPosition;
	}
}
