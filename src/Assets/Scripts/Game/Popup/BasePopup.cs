/*
 * Tracks open popups on a shared static stack and gives each popup type T a static handle to its
 * scene instance, set in Awake. Opening pushes the popup's object on top after taking out any
 * earlier entry for it, and closing takes it out from wherever it sits. HASPOPUP follows the
 * stack's count after each change. Subclasses hook in through Init, OnOpen and OnClose.
 */
using System.Collections.Generic;
using UnityEngine;

public delegate void OnPopupClose();
public delegate void OnPopupConfirm(bool confirm);

// The open popups, the top one last: the back key goes to OPENPOPUP.Peek().
public class BasePopup
{
	public static int HASPOPUP = 0;
	public static Stack<GameObject> OPENPOPUP = new Stack<GameObject>();
}

// A popup of the scene: _popup is the scene's one; goPopup (the panel) and goPopupBG are shown while it is open.
public class BasePopup<T> : MonoBehaviour where T : BasePopup<T>
{
	protected static T _popup;

	public GameObject goPopup;
	public GameObject goPopupBG;

	protected OnPopupClose _closeCallback;
	protected OnPopupConfirm _confirmCallback;

	public static bool IsOpen
	{
		get { return _popup != null && _popup.goPopup.activeSelf; }
	}

	public static void Open()
	{
		if (_popup != null)
		{
			_popup.OpenPopup();
		}
	}

	public static void Close()
	{
		if (_popup != null)
		{
			_popup.ClosePopup();
		}
	}

	void Awake()
	{
		// One handle per closed type T: a later Awake of the same type replaces it.
		_popup = (T)this;
		goPopup.SetActive(false);
		goPopupBG.SetActive(false);
		Init();
	}

	protected virtual void Init()
	{
	}

	protected virtual void OpenPopup(OnPopupClose close = null, OnPopupConfirm confirm = null)
	{
		_closeCallback = close;
		_confirmCallback = confirm;

		// Reopening an open popup moves it to the top instead of stacking it twice.
		RemoveFromStack();
		BasePopup.OPENPOPUP.Push(gameObject);
		BasePopup.HASPOPUP = BasePopup.OPENPOPUP.Count;

		goPopupBG.SetActive(true);
		goPopup.SetActive(true);
		OnOpen();
	}

	protected virtual void ClosePopup()
	{
		RemoveFromStack();

		goPopup.SetActive(false);
		goPopupBG.SetActive(false);
		OnClose();

		if (_closeCallback != null)
		{
			// Cleared before the call, so a callback that reopens this popup keeps the new
			// callback it sets.
			OnPopupClose callback = _closeCallback;
			_closeCallback = null;
			callback();
		}
	}

	protected virtual void OnOpen()
	{
	}

	protected virtual void OnClose()
	{
	}

	protected virtual void OnBackPressed()
	{
		OnClosePressed();
	}

	public virtual void OnClosePressed()
	{
		ClosePopup();
	}

	public void SetFront()
	{
		transform.SetAsLastSibling();
	}

	public void SetBack()
	{
		transform.SetAsFirstSibling();
	}

	void RemoveFromStack()
	{
		GameObject[] open = BasePopup.OPENPOPUP.ToArray();
		BasePopup.OPENPOPUP.Clear();
		// Stack.ToArray lists the top first, so pushing from the end keeps the order: A, B, C with
		// B removed gives A, C with C on top.
		for (int i = open.Length - 1; i >= 0; i--)
		{
			if (!ReferenceEquals(open[i], gameObject))
			{
				BasePopup.OPENPOPUP.Push(open[i]);
			}
		}
		BasePopup.HASPOPUP = BasePopup.OPENPOPUP.Count;
	}
}
