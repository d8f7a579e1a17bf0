/*
 * Turns mouse presses on this object's collider into a click event. A press followed by a release
 * on the same object, while interactable and while any Item on it is not swapping, fires onClick
 * 0.1 seconds later.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SpecialItemButton : MonoBehaviour
{
    [System.Serializable]
    public class ButtonClickedEvent : UnityEngine.Events.UnityEvent { }

    [SerializeField]
    private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

    public ButtonClickedEvent onClick
    {
        get { return m_OnClick; }
        set { m_OnClick = value; }
    }

    public bool interactable = true;

    bool _isPointerDown;
    Item _item;

    /// <summary>
    /// Clears the pending press so the next release produces no click.
    /// </summary>
    public void Cancel()
    {
        _isPointerDown = false;
    }

    void Awake()
    {
        _item = GetComponent<Item>();
    }

    void OnMouseDown()
    {
        if (!interactable)
        {
            return;
        }

        _isPointerDown = true;
        Press();
    }

    void OnMouseUp()
    {
        if (!interactable)
        {
            return;
        }

        if (!_isPointerDown)
        {
            return;
        }

        if (_item != null && _item.IsSwapping)
        {
            return;
        }

        _isPointerDown = false;
        Release();
    }

    void Press()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
    }

    void Release()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // interactable stays false during the 0.1 second delay, so extra presses and releases in
        // that window are ignored; the Invoke string must match the method name.
        interactable = false;
        Invoke("InvokeOnClickAction", 0.1f);
    }

    void InvokeOnClickAction()
    {
        interactable = true;
        if (m_OnClick != null)
        {
            m_OnClick.Invoke();
        }
    }
}
