/*
 * Moves a group of context buttons to a given position and reports the pressed button (none, info
 * or swap) to an optional callback. Open hides the swap button when UICreatureItem reports the
 * selection equipped, and labels it equip otherwise. OpenTeam always shows it, labelled swap. Each
 * button closes the popup, invokes the callback once and then drops it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ContextMenuPopup : BasePopup<ContextMenuPopup> {
	public GameObject goContextButtons;
	public GameObject goSwapButton;
	public GameObject goSwapText;
	public TextMeshProUGUI swapText;

	OnContextMenu	_contextCallback;

	public static void Open(Vector3 vPos, OnContextMenu cb = null)
	{
		if (_popup != null)
		{
			_popup.ReloadInfo(vPos, cb);
			_popup.OpenPopup(null, null);
		}
    }

    public static void OpenTeam(Vector3 vPos, OnContextMenu cb = null)
    {
        if (_popup != null)
        {
            _popup.ReloadTeamInfo(vPos, cb);
            _popup.OpenPopup(null, null);
        }
    }

    private void ReloadInfo(Vector3 vPos, OnContextMenu cb)
    {
        _contextCallback = cb;

		// vPos is a world position, and the whole button group is moved there on every open.
		goContextButtons.transform.position = vPos;

		if (UICreatureItem.IsSelectedEquipped)
		{
			goSwapButton.SetActive(false);
			goSwapText.SetActive(false);
		}
		else
        {
            goSwapButton.SetActive(true);
            goSwapText.SetActive(true);
        }

		// 언어 바뀌기 때문에 Reload
		swapText.text = LocalizationData.Get("BUTTON_EQUIP");
    }

    private void ReloadTeamInfo(Vector3 vPos, OnContextMenu cb)
	{
        _contextCallback = cb;

		goContextButtons.transform.position = vPos;

		goSwapButton.SetActive(true);
        goSwapText.SetActive(true);

		swapText.text = LocalizationData.Get("BUTTON_SWAP");
    }

    public void OnCancelPressed()
	{
		// The popup is closed before the callback runs, the reverse of ConfirmPopup, which invokes
		// first and then closes.
		ClosePopup();

		if (_contextCallback != null)
		{
			_contextCallback(ContextMenuResult.NONE);
		}
		_contextCallback = null;
    }

	public void OnInfoPressed()
	{
        ClosePopup();

        if (_contextCallback != null)
        {
            _contextCallback(ContextMenuResult.INFO);
        }
        _contextCallback = null;
    }

	public void OnSwapPressed()
	{
        ClosePopup();

        if (_contextCallback != null)
        {
            _contextCallback(ContextMenuResult.SWAP);
        }
        _contextCallback = null;
    }
}
