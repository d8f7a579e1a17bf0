/*
 * Shows the details of one chest slot and its unlock or gem-open actions. The static entry points
 * forward to the shared `_popup` instance. `ReloadInfo` takes a copy of the slot's chest, fills
 * the labels, and picks one of three button layouts from this chest's and the account's unlocking
 * flags. While the state is UNLOCKING, `UpdatePopup` (driven each frame from UIGacha) refreshes
 * the countdown and the gem price. `OnOpenPressed` then spends that `_price`.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChestInfoPopup : BasePopup<ChestInfoPopup> {
	// [1] 타이틀
	[Header("[ Chest Info ]")]
	public Image iconChest;
	public TextMeshProUGUI arena;	// 경기장 종류: 5-5MMR
	public TextMeshProUGUI title;
	public TextMeshProUGUI gold;
	public TextMeshProUGUI creature;
	public TextMeshProUGUI remainTime;
	// 3. unlock
	public TextMeshProUGUI unlockTime;	 // 12 시간
	// 4. open
	public TextMeshProUGUI price;
	public GameObject goUnlockButton;	// 잠금 해제
	public GameObject goOpenButton;	// 즉시 열기
	public GameObject goRemainTime;	// 남은 시간
	public GameObject goWarning;
	public UIDropRate chestDrop;

	private int 		_slotIndex;
	private DateTime	_timeAvailable;

	/// <summary>
	/// Copy of the chest taken in `ReloadInfo`. `UpdatePopup` reads its unlocking flag until the
	/// next reload.
	/// </summary>
	private UserChest	_copiedUserChest;
	private UIGachaButtonState	_state;

	/// <summary>
	/// Written by `ReloadInfo` and `UpdatePopup`, then sent as the cost by `OnOpenPressed`. Zero
	/// once the unlock time has passed.
	/// </summary>
	private int      _price;             // 남은 시간에 해당하는 젬 가격

    private string   _remainTxt;
    private string   _hourText;
    private string   _minText;
    private string   _secText;

    /// <summary>
    /// Does nothing until a popup instance exists. Fills the content before showing the popup, so
    /// it never opens with the previous slot's data.
    /// </summary>
    public static void Open(int nSlotIndex, UIGachaButtonState currentState = UIGachaButtonState.EMPTY)
	{
		if (_popup != null)
		{
			_popup.ReloadInfo(nSlotIndex, currentState);
			_popup.OpenPopup(null, null);
		}
    }

    public static void OnUpdate() // Update in UIGacha
    {
        _popup.UpdatePopup();
    }

    /// <summary>
    /// Returns Vector3.zero when no popup instance exists.
    /// </summary>
    public static Vector3 GetUnlockButtonPos()
    {
        if (_popup != null)
        {
            return _popup.goUnlockButton.transform.position;
        }

        return Vector3.zero;
    }

	public static void Unlock()
	{
		if (_popup != null)
		{
			_popup.OnUnlockPressed();
		}
	}

	private void ReloadInfo(int nSlotIndex, UIGachaButtonState currentState)
	{
		_slotIndex = nSlotIndex;
		_state = currentState;
        _copiedUserChest = AccountManager.CurrentUser.GetChest(nSlotIndex);

        // Labels are loaded before the null-chest return, so the countdown text always has its
        // units.
        _remainTxt = LocalizationData.Get("POUP_CHEST_INFO_OPEN_REMAINING");
        _hourText  = LocalizationData.Get("LABEL_HOUR");
        _minText   = LocalizationData.Get("LABEL_MINUTE");
        _secText   = LocalizationData.Get("LABEL_SECOND");

        if (_copiedUserChest == null)
		{
			return;
		}

        Image cImage = CachedResources.Load<Image>(_copiedUserChest.cData.icon);
        if (cImage != null)
        {
            iconChest.overrideSprite = cImage.sprite;
        }

        chestDrop.chestName = _copiedUserChest.cData.name;

        PvPData pvpData = PvPData.Get(_copiedUserChest.tierBonus);
        arena.text = pvpData.Title;

        title.text = LocalizationData.Get(_copiedUserChest.cData.title);

        gold.text = string.Format("{0}-{1}", _copiedUserChest.cData.gold_min, _copiedUserChest.cData.gold_max);
        // 적당히 맞추자
        creature.text = string.Format("{0}", _copiedUserChest.cData.card_max);

        // Three layouts: this chest idle with no unlock running anywhere shows Unlock; this chest
        // idle while another chest unlocks offers a gem open at full price; otherwise this chest
        // is unlocking and gets a speed-up.
        if (!_copiedUserChest.unlocking && !AccountManager.CurrentUser.HasCurrentUnlocking)
        {
            // OPEN - No Unlock now
            int nSec = _copiedUserChest.cData.cooltime;
			Debug.LogFormat("OPENN with TIME");
            // Whole units only, chosen by strict comparisons. 7200 gives "2 HOUR", 3600 falls to
            // "60" minutes, and 60 falls to "60" seconds.
            if (nSec > 3600)
            {
                unlockTime.text = string.Format("{0} {1}", nSec / 3600, _hourText.ToUpper());
            }
            else if (nSec > 60)
            {
                unlockTime.text = string.Format("{0} {1}", nSec / 60, _minText);
            }
            else
            {
                unlockTime.text = string.Format("{0} {1}", nSec, _secText);
            }

            goUnlockButton.SetActive(true);
            goOpenButton.SetActive(false);
            goRemainTime.SetActive(false);
        }
        else if (!_copiedUserChest.unlocking && AccountManager.CurrentUser.HasCurrentUnlocking)
        {
            goUnlockButton.SetActive(false);

            // OPEN - With Gem
            _price = Mathf.CeilToInt(_copiedUserChest.cData.cooltime / 60f / 10f);
            if (_price > AccountManager.CurrentUser.CurrentGem)
            {
				price.color = Color.red;
            }
            else
            {
				price.color = Color.white;
            }
            price.text = string.Format("{0}<sprite name=\"gem\">", _price);
            Debug.LogFormat("OPEN with GEM: Price = {0}", _price);
            goOpenButton.GetComponent<AnimatedButton>().interactable = true;
            goOpenButton.SetActive(true);
            remainTime.text = LocalizationData.Get("POPUP_CHEST_INFO_OPEN_WAITING");
            remainTime.color = Color.red;
            goRemainTime.SetActive(true);
        }
        else
        {
			Debug.LogFormat("SPEED UP with GEM");
            // The countdown target is the unlock start plus the cooldown. `UpdatePopup` subtracts
            // it from UtcNow, so `unlockedTime` is treated as UTC. The remaining-time text is left
            // for `UpdatePopup` to fill.
            _timeAvailable = _copiedUserChest.unlockedTime.AddSeconds(_copiedUserChest.cData.cooltime);

            goUnlockButton.SetActive(false);
            goOpenButton.GetComponent<AnimatedButton>().interactable = true;
            goOpenButton.SetActive(true);

            remainTime.color = Color.white;
            goRemainTime.SetActive(true);
        }
    }

    private void UpdatePopup()
    {
        // Only the UNLOCKING state has a countdown, whether it came from `Open` or from
        // `OnUnlockPressed`.
        if (_state != UIGachaButtonState.UNLOCKING)
        {
            return;
        }

        int nSec;

        TimeSpan ts = _timeAvailable - DateTime.UtcNow;
        nSec = (int)ts.TotalSeconds;

        if (_copiedUserChest.unlocking)
        {
            // Shows the hour and minute parts of the span. 5400 s remaining gives "1 hour 30 min".
            if (nSec > 3600)
            {
                remainTime.text = string.Format("{0}\n{1} {2} {3:D2} {4}", _remainTxt, (_timeAvailable - DateTime.UtcNow).Hours,
                    _hourText, (_timeAvailable - DateTime.UtcNow).Minutes, _minText);
            }
            else if (nSec > 60)
            {
                remainTime.text = string.Format("{0}\n{1} {2} {3:D2} {4}", _remainTxt, 
             			(_timeAvailable - DateTime.UtcNow).Minutes, _minText,
                        (_timeAvailable - DateTime.UtcNow).Seconds, _secText);
            }
            else if (nSec > 0 && nSec <= 60)
            {
                // Under a minute, whole total seconds are shown without padding.
                remainTime.text = string.Format("{0}\n{1} {2}", _remainTxt,
                                                (int)(_timeAvailable - DateTime.UtcNow).TotalSeconds, _secText);
            }
            else
            {
                remainTime.text = LocalizationData.Get("POUP_CHEST_INFO_OPEN_NOW");
            }

            // 가격 평가
            if(nSec > 0)
            {
                // The price follows the remaining time. 25.5 minutes left gives 2.55, rounded up
                // to 3 gems.
                _price = Mathf.CeilToInt((float)(_timeAvailable - DateTime.UtcNow).TotalMinutes / 10f);
                if (_price > AccountManager.CurrentUser.CurrentGem)
                {
                    price.color = Color.red;
                }
                else
                {
                    price.color = Color.white;
                }
                price.text = string.Format("{0}<sprite name=\"gem\">", _price);
            }
            else
            {
                // A finished unlock opens for free, and `OnOpenPressed` then passes 0 as the cost.
                _price = 0;
                price.text = LocalizationData.Get("LABEL_FREE");
            }
        }
    }

    /// <summary>
    /// Starts the unlock on the account, then closes the popup so the slot view can refresh. The
    /// next `Open` for this slot reflects the new unlocking state.
    /// </summary>
    public void OnUnlockPressed()
	{
		AccountManager.CurrentUser.UnlockChest(_slotIndex);
        _state = UIGachaButtonState.UNLOCKING;

        // To update     
        ClosePopup();
	}

	public void OnOpenPressed()
	{
        // Disabled before the request so repeated presses cannot send a second open while one is
        // pending. It is turned back on only when the request fails.
        goOpenButton.GetComponent<AnimatedButton>().interactable = false;
        if (AccountManager.CurrentUser.CurrentGem >= _price)
        {
			// Takes a fresh chest from the account rather than the cached copy, so the name sent
			// matches the slot's current chest.
			UserChest copiedChest = AccountManager.CurrentUser.GetChest(_slotIndex);
            BasePopup<LoadingPopup>.Open();
            AccountManager.CurrentUser.OpenSlotChest(copiedChest.cData.name, _slotIndex, _price, (bool success) =>
            {
                BasePopup<LoadingPopup>.Close();

                if (success)
                {
                    // On success the slot is marked empty and the "ReloadGacha" event redraws the
                    // gacha view before the popup closes.
                    _state = UIGachaButtonState.EMPTY;
                    UnityEventManager.TriggerEvent("ReloadGacha");
                    ClosePopup();
                }
                else
                {
                    goOpenButton.GetComponent<AnimatedButton>().interactable = true;
                }
            });
        }
    }
}
