/*
 * Drives one chest slot button: it reads the user's chest for slotIndex, picks a
 * UIGachaButtonState from the chest's unlocking and available flags, and sets icon, caption and
 * colours to match. OnReload rebuilds the whole view and runs on Awake, on the "ReloadGacha" event
 * and on language changes. While a chest counts down, the public OnUpdate renders the remaining
 * time and, once it reaches zero, ends the unlock and broadcasts "ReloadGacha" so every listening
 * slot re-reads its chest. Pressing an open chest opens it on the account; any other state opens
 * the chest info popup.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Display state of a slot; OnGachaPressed opens the chest only in OPEN and hands any other state
/// to ChestInfoPopup.
/// </summary>
public enum UIGachaButtonState
{
    OPEN,
    UNLOCKING,
    LOCKED,
    UNCLOCKABLE,
    EMPTY,
}

public class UIGachaButton : MonoBehaviour
{
    #region 슬롯 번호
    public int slotIndex;
    #endregion
    #region 기타 변수
    public AnimatedButton gachaButton;
    public Animator gachaAnim;
    public TextMeshProUGUI gachaRemain;
    public Image iconChest;
    public Image bgActive;
    public GameObject goEmptyBox;
    /// <summary>
    /// Moment the countdown ends: the chest's unlockedTime plus its cooltime in seconds, measured
    /// against DateTime.UtcNow, so unlockedTime must be a UTC value for the countdown to match.
    /// </summary>
    private DateTime _timeAvailable;
    /// <summary>
    /// Snapshot taken on each OnReload; OnGachaPressed fetches the chest again rather than using
    /// it.
    /// </summary>
    private UserChest _copiedUserChest;
    #endregion
    #region Star
    [Header("[ Prefab Star Gauge ]")]
    public GameObject prefabGaugeItem;
    private List<GameObject> _starItems = new List<GameObject>();
    #endregion
    #region 상태 관련 변수
    // State/Mode
    private UIGachaButtonState _state;
    #endregion
    #region 글로벌 텍스트
    /// <summary>
    /// Unit labels cached by OnReload so OnUpdate need not look them up each tick; a language
    /// change reloads them.
    /// </summary>
    private string _hourText;
    private string _minText;
    private string _secText;
    #endregion

    #region 초기화 및 UI 리로드
    private void Awake()
    {
        // Subscribe before the first reload so a "ReloadGacha" raised by any slot also rebuilds
        // this one; OnDestroy removes the listener.
        UnityEventManager.StartListening("ReloadGacha", OnReload);
        OnReload();
    }
    #endregion


    private void OnDestroy()
    {
        UnityEventManager.StopListening("ReloadGacha", OnReload);
    }


    #region 로컬라이제이션
    private void OnEnable()
    {
        LanguageManager.LanguageChanged += OnLanguageChanged;
    }

    private void OnDisable()
    {
        LanguageManager.LanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged()
    {
        OnReload();
    }
    #endregion


    /// <summary>
    /// Order matters: chest and labels are read first, the empty case returns early, and only then
    /// is the shared look reset (remain text hidden, highlight off) before exactly one Set* method
    /// finishes the state.
    /// </summary>
    private void OnReload()
    {
        _copiedUserChest = AccountManager.CurrentUser.GetChest((slotIndex));

        // 글로벌 텍스트
        _hourText = LocalizationData.Get("LABEL_HOUR");
        _minText = LocalizationData.Get("LABEL_MINUTE");
        _secText = LocalizationData.Get("LABEL_SECOND");

        if (_copiedUserChest == null)
        {
            // 빈 슬롯
            SetEmpty();

            return;
        }

        goEmptyBox.SetActive(false);

        // The icon path loads a cached Image and only its sprite is reused; if nothing loads, the
        // previous sprite stays.
        var chestImage = CachedResources.Load<Image>(_copiedUserChest.cData.icon);
        if (chestImage != null)
        {
            iconChest.overrideSprite = chestImage.sprite;
        }

        // For example, a cooltime of 3600 makes the chest ready one hour after unlockedTime.
        _timeAvailable = _copiedUserChest.unlockedTime.AddSeconds(_copiedUserChest.cData.cooltime);
        iconChest.enabled = true;
        bgActive.enabled = false;

        gachaRemain.gameObject.SetActive(false);

        // Not unlocking leads to LOCKED or UNCLOCKABLE; unlocking and available leads to OPEN;
        // unlocking but not yet available leads to UNLOCKING with a countdown.
        if (!_copiedUserChest.unlocking)
        {
            // 잠금해제가 안된 경우
            SetCollectable();
        }
        else
        {
            // 잠금해제가 된 경우
            if (_copiedUserChest.available)
            {
                SetOpen();
            }
            else
            {
                SetUnlocked();
            }
        }
    }


    #region 남은 시간 표시

    /// <summary>
    /// Does nothing outside UNLOCKING. Whole remaining seconds pick the format: 3725 s shows 1 hour
    /// 02 minutes, 125 s shows 2 minutes 05 seconds, 45 s shows 45 seconds, and zero or less ends
    /// the unlock.
    /// </summary>
    public void OnUpdate()
    {
        if (_state == UIGachaButtonState.UNLOCKING)
        {
            int times;
            var remain = _timeAvailable - DateTime.UtcNow;
            times = (int)remain.TotalSeconds;

            if (times > 3600)
            {
                // 1시간이 넘어갈 경우
                gachaRemain.text =
                    string.Format("<size=40>{0}</size>\n<size=35>{1} {2} {3:D2} {4}</size>",
                        LocalizationData.Get("LABLE_GACHASLOT_REMAINING"), (_timeAvailable - DateTime.UtcNow).Hours,
                        _hourText, (_timeAvailable - DateTime.UtcNow).Minutes, _minText);
                gachaRemain.color = Color.white;
            }
            else if (times > 60)
            {
                // 1시간보다 적게 남았을 경우
                gachaRemain.text =
                    string.Format("<size=40>{0}</size>\n<size=35>{1} {2} {3:D2} {4}</size>",
                        LocalizationData.Get("LABLE_GACHASLOT_REMAINING"), (_timeAvailable - DateTime.UtcNow).Minutes,
                        _minText, (_timeAvailable - DateTime.UtcNow).Seconds, _secText);
                gachaRemain.color = Color.white;
            }
            else if (times > 0 && times <= 60)
            {
                // 1분보다 적게 남았을 경우
                gachaRemain.text =
                    string.Format("<size=40>{0}</size>\n<size=35>{1} {2}</size>",
                        LocalizationData.Get("LABLE_GACHASLOT_REMAINING"), (int)(_timeAvailable - DateTime.UtcNow).TotalSeconds,
                        _secText);
                gachaRemain.color = Color.white;
            }
            else
            {
                // Marks the unlock finished on the account; the event then makes every listening
                // slot, this one included, run OnReload and pick its state again.
                AccountManager.CurrentUser.UnlockEndChest(slotIndex);
                UnityEventManager.TriggerEvent("ReloadGacha");
            }
        }
    }
    #endregion


    #region 상태 변경
    /// <summary>
    /// Empty slot: button disabled, the remain text object stays active but blank, and the
    /// empty-box placeholder is shown.
    /// </summary>
    private void SetEmpty()
    {
        UnAvailable();
        gachaRemain.text = string.Empty;
        iconChest.enabled = false;
        bgActive.enabled = false;
        
        goEmptyBox.SetActive(true);

        _state = UIGachaButtonState.EMPTY;
    }

    /// <summary>
    /// Reached only for chests not yet unlocking. If another chest is already unlocking, this one
    /// is LOCKED and offers an instant open for gems; otherwise it is UNCLOCKABLE and invites a tap
    /// to start unlocking.
    /// </summary>
    private void SetCollectable()
    {
        if (AccountManager.CurrentUser.HasCurrentUnlocking)
        {
            // 잠금 해제 상태
            gachaButton.interactable = true;
            _state = UIGachaButtonState.LOCKED;

            // One gem per ten started minutes of cooltime, rounded up: 3600 s is 60 min, so 6
            // gems; 3700 s is about 61.7 min, so 7 gems.
            int gemNeedForUnlock = Mathf.CeilToInt(_copiedUserChest.cData.cooltime / 60f / 10f);
            // Red text when the user's current gems fall short of the price.
            if (gemNeedForUnlock > AccountManager.CurrentUser.CurrentGem)
            {
                // 재화 부족
                gachaRemain.color = Color.red;
            }
            else
            {
                // 재화 충분
                gachaRemain.color = Color.white;
            }
            gachaRemain.text = string.Format("<color=#04FF6DFF>{0}</color>\n<size=60>{1}<sprite name=\"gem\"></size>",
                LocalizationData.Get("LABEL_GACHASLOT_OPEN_NOW"), gemNeedForUnlock);
        }
        else
        {
            gachaButton.interactable = true;
            gachaRemain.text = LocalizationData.Get("TEXT_CHEST_TAP_TO_UNLOCK");
            gachaRemain.color = Color.white;
            _state = UIGachaButtonState.UNCLOCKABLE;
        }

        gachaRemain.gameObject.SetActive(true);
    }

    /// <summary>
    /// Sets no text itself; OnUpdate fills in the countdown on its next call.
    /// </summary>
    private void SetUnlocked()
    {
        _timeAvailable = _copiedUserChest.unlockedTime.AddSeconds(_copiedUserChest.cData.cooltime);

        gachaButton.interactable = true;

        gachaRemain.gameObject.SetActive(true);
        _state = UIGachaButtonState.UNLOCKING;
    }

    private void SetOpen()
    {
        Available();
        _state = UIGachaButtonState.OPEN;
    }

    private void Available()
    {
        bgActive.enabled = true;
        gachaButton.interactable = true;
        gachaRemain.text = string.Format("{0}", LocalizationData.Get("TEXT_CHEST_OPEN_NOW"));

        gachaRemain.gameObject.SetActive(true);
    }

    private void UnAvailable()
    {
        gachaButton.interactable = false;

        gachaRemain.gameObject.SetActive(true);
    }
    #endregion


    /// <summary>
    /// Fetches the chest fresh instead of using the snapshot. The loading popup stays up until
    /// OpenSlotChest calls back; on success the slot is set EMPTY and reloaded, on failure only the
    /// popup closes.
    /// </summary>
    public void OnGachaPressed()
    {
        if (_state == UIGachaButtonState.OPEN)
        {
            // 열려있는 경우
            BasePopup<LoadingPopup>.Open();
            var chest = AccountManager.CurrentUser.GetChest(slotIndex);
            AccountManager.CurrentUser.OpenSlotChest(chest.cData.name, slotIndex, 0, (success) =>
            {
                BasePopup<LoadingPopup>.Close();
                if (success)
                {
                    _state = UIGachaButtonState.EMPTY;
                    OnReload();
                }
            });
        }
        else
        {
            // 닫혀있는 경우 or 잠금 해제 중인 경우
            ChestInfoPopup.Open(slotIndex, _state);
        }
    }


    /// <summary>
    /// Tutorial variant without the loading popup. It returns UNCLOCKABLE for every non-OPEN state,
    /// whatever the real state is, and returns OPEN as soon as the open request is sent, before the
    /// callback reports success.
    /// </summary>
    public UIGachaButtonState OnFTUEGachaPressed()
    {
        if (_state != UIGachaButtonState.OPEN)
        {
            ChestInfoPopup.Open(slotIndex, _state);
            return UIGachaButtonState.UNCLOCKABLE;

        }

        // 열려있는 경우
        var chest = AccountManager.CurrentUser.GetChest(slotIndex);
        AccountManager.CurrentUser.OpenSlotChest(chest.cData.name, slotIndex, 0, (success) =>
        {
            if (success)
            {
                _state = UIGachaButtonState.EMPTY;
                OnReload();
            }
        });
        return UIGachaButtonState.OPEN;
    }
}
