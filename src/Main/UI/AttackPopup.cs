/*
 * Drives the in-match zap overlay: counters and animations for incoming and outgoing zaps, low-HP
 * countdown badges, the sudden-death banner and red screen flashes. The static methods forward to
 * the shared _popup instance, so it must be set before any of them is called. Incoming zaps
 * accumulate in _recvQueuedCount, capped by the PvP data, and are spent one at a time through
 * UseBolts or cleared by BlockAttack. Outgoing zaps are split across three creature slots by
 * comparing charged gem colors with the slot colors that SetElements captures from the power-up
 * controller, then shown as pooled flying counters.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class AttackPopup : BasePopup<AttackPopup>
{
    // ----------------------------------------------
    // Zap Receiving Objects
    // ----------------------------------------------
    [Header("[ Recv ]")]
    public TextMeshProUGUI recvCount;
    public GameObject goRecving;
    public GameObject goFxRecving;
    [Tooltip("Secondary Counter Animation")]
    public GameObject goRecvCounter;

    // ----------------------------------------------
    // Alert Objects
    // ----------------------------------------------
    [Header("[ Alert ]")]
    [Tooltip("Show When Enemey HP Below 3")]
    public UIRedAlert redAlert;
    [Tooltip("Show When Local Creature is dead")]
    public GameObject goRedScreen;

    // ----------------------------------------------
    // Zap Sending Objects
    // ----------------------------------------------
    [Header("[ Send ]")]    
    public GameObject[] goSending;
    /// <summary>
    /// While true, incoming zaps still update the counter text and play audio, but the receiving
    /// indicator is not shown or animated; HideZapReceive sets it and ShowZapReceive clears it.
    /// </summary>
    bool _zapHidden = false;


    // ----------------------------------------------
    // Animation Curves
    // ----------------------------------------------
    [Header("[ Animation Curves ]")]
    [Tooltip("Scale Animation Curve")]
    public AnimationCurve animScale;    

    // ----------------------------------------------
    // 3 Countdown Alert
    // ----------------------------------------------
    [Header("[ HP Warning ]")]
    public GameObject goMyCount;
    public GameObject goOppCount;
    public TextMeshProUGUI textMyCount;
    public TextMeshProUGUI textOppCount;
    public GameObject goSuddenDeath;
    public TextMeshProUGUI textSuddenDeath;

    /// <summary>
    /// Incoming zaps not yet used, kept between zero and PvPData.Current.zap_max and read through
    /// CurrentAttackCount.
    /// </summary>
    int _recvQueuedCount = 0;
    /// <summary>
    /// Number of gems sent so far; SendAttack grows it and UseSendAttack resets it to zero.
    /// </summary>
    int _sendQueuedCount = 0;

    OnPopupClose _alertCallback = null;

    public PowerUpController _powerupController;

    /// <summary>
    /// Color of each of the three power-up slots, filled by SetElements. Until then all three are
    /// zero, so RunSending treats them as one shared color.
    /// </summary>
    int[] slotElement = new int[3];

    public static void Front()
    {

        _popup.SetFront();
    }

    public static void Back()
    {
        _popup.SetBack();
    }

    public static void Receiving(int recvCount)
    {
        _popup.RecvAttack(recvCount);
    }
    /// <summary>
    /// Returns false and changes nothing when no incoming zap is queued; otherwise spends one.
    /// </summary>
    public static bool UseBolts()
    {
        return _popup.UseRecvAttack();
    }
    public static void BlockAttack()
    {
        _popup.ClearRecvAttack();
    }

    /// <summary>
    /// Takes the list of charged gem colors; its length is added to the send counter before
    /// RunSending splits the gems.
    /// </summary>
    public static void Sending(List<int> sendCount)
    {
        _popup.SendAttack(sendCount);
    }

    public static void FTUESending()
    {
        _popup.FTUEZAPRunSending();
    }

    public static void UseSending(int nRemainCount)
    {
        _popup.UseSendAttack(nRemainCount);
    }

    public static void ScreenAlert(OnPopupClose callback)
    {
        _popup.RunScreenAlert(callback);
    }
    public static void ScreenAlertImmediate()
    {
        _popup.RunScreenAlertImmediate();
    }

    public static int CurrentAttackCount
    {
        get
        {
            return _popup._recvQueuedCount;
        }
    }

    public static void BlinkRedAlert()
    {
        if (_popup.redAlert != null)
        {
            _popup.redAlert.BlinkOnce();
        }
    }

    /// <summary>
    /// Showing blinks continuously; hiding deactivates the alert object rather than stopping a
    /// blink.
    /// </summary>
    public static void ShowRedAlert(bool bShow)
    {
        if (_popup.redAlert != null)
        {
            if (bShow)
            {
                _popup.redAlert.BlinkContinuous();
            }
            else 
            {
                _popup.redAlert.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Must run before zaps are sent, because RunSending compares gem colors against these three
    /// values. It reads the first three power-up items, so the controller needs at least three.
    /// </summary>
    public void SetElements()
    {
        for (int i = 0; i < slotElement.Length; i++)
        {
            slotElement[i] = _powerupController.powerUpItems[i].itemColor;
        }
    }

    /// <summary>
    /// HP above 3 hides the badge. HP from 1 to 3 shows the number and plays the scale tween
    /// forward. HP of 0 or below plays the tween in reverse without deactivating the object.
    /// </summary>
    public static void MyAlertCountdown(int hp)
    {
        if (hp > 3)
        {
            _popup.goMyCount.SetActive(false);
        }
        else if (hp <= 3 && hp > 0)
        {
            _popup.textMyCount.text = string.Format("{0}", hp);
            _popup.goMyCount.SetActive(true);
            _popup.goMyCount.GetComponent<TweenScale>().PlayForward();
        }
        else
        {
            _popup.goMyCount.GetComponent<TweenScale>().PlayReverse();
        }
    }

    /// <summary>
    /// Same thresholds as MyAlertCountdown, applied to the opponent badge.
    /// </summary>
    public static void OppAlertCountdown(int hp)
    {
        if (hp > 3)
        {
            _popup.goOppCount.SetActive(false);
        }
        else if (hp <= 3 && hp > 0)
        {
            _popup.textOppCount.text = string.Format("{0}", hp);
            _popup.goOppCount.SetActive(true);
            _popup.goOppCount.GetComponent<TweenScale>().PlayForward();
        }
        else
        {
            _popup.goOppCount.GetComponent<TweenScale>().PlayReverse();
        }
    }

    public static void HideAlertCountdown()
    {
        _popup.goOppCount.SetActive(false);
        _popup.goMyCount.SetActive(false);
    }

    /// <summary>
    /// Reverses both countdown badge tweens, then shows the banner with the given text.
    /// </summary>
    public static void ShowSuddenDeath(string msg)
    {
        _popup.goMyCount.GetComponent<TweenScale>().PlayReverse();
        _popup.goOppCount.GetComponent<TweenScale>().PlayReverse();
        _popup.goSuddenDeath.SetActive(true);
        _popup.textSuddenDeath.text = msg;
    }

    public static void HideSuddenDeath()
    {
        _popup.goSuddenDeath.SetActive(false);
    }

    /// <summary>
    /// Resets every overlay element. It also sets _zapHidden, so incoming zaps stay invisible until
    /// ShowZapReceive is called.
    /// </summary>
    public static void HideAll()
    {
        _popup.goRedScreen.SetActive(false);
        AttackPopup.ShowRedAlert(false);
        AttackPopup.HideAlertCountdown();
        AttackPopup.HideSuddenDeath();
        AttackPopup.HideZapReceive();
        AttackPopup.HideZapSending();
    }
    public static void HideZapReceive()
    {
        _popup.goRecving.SetActive(false);
        _popup._zapHidden = true;
    }
    public static void ShowZapReceive()
    {
        _popup.goRecving.SetActive(true);
        _popup._zapHidden = false;
    }
    public static void HideZapSending()
    {
        foreach (var o in _popup.goSending)
        {
            o.SetActive(false);
        }
    }

    #region Private Zap
    void RecvAttack(int nCount)
    {
        // Example: 4 queued plus 3 received with zap_max 5 gives 7, which is clamped to 5.
        _recvQueuedCount += nCount;
        _recvQueuedCount = Mathf.Min(PvPData.Current.zap_max, _recvQueuedCount);
        RunReceiving();
    }
    bool UseRecvAttack()
    {
        if (_recvQueuedCount == 0)
        {
            return false;
        }

        _recvQueuedCount--;
        // Shown with two digits, so going from 4 to 3 displays 03; RunReceiving writes the plain
        // number instead.
        recvCount.text = string.Format("{0:D2}", _recvQueuedCount);
        // On reaching zero the indicator shrinks over half a second and is deactivated only when
        // the tween completes.
        if (_recvQueuedCount <= 0)
        {
            LeanTween.scale(goRecving, Vector3.zero, 0.5f).setOnComplete(()=> 
            {
                goRecving.SetActive(false);
            });
            
        }

        return true;
    }

    void SendAttack(List<int> chargeGems)
    {
        _sendQueuedCount += chargeGems.Count;
        RunSending(chargeGems);
    }
    void UseSendAttack(int nRemainCount)
    {
        _sendQueuedCount = 0;
    }

    /// <summary>
    /// Drops every queued incoming zap at once and shrinks the indicator over 0.2 seconds, faster
    /// than after a normal last use.
    /// </summary>
    void ClearRecvAttack()
    {
        _recvQueuedCount = 0;
        recvCount.text = string.Format("0");
        LeanTween.scale(goRecving, Vector3.zero, 0.2f).setOnComplete(()=> 
        {
            goRecving.SetActive(false);
        });
    }

    void RunReceiving()
    {
        // Text and audio update even while the indicator is hidden, so the count is already
        // correct when ShowZapReceive brings it back.
        recvCount.text = string.Format("{0}", _recvQueuedCount);
        Singleton<AudioManager>.Instance.ZapReceivedAudio();

        if (_zapHidden == true)
        {
            return;
        }

        // A hidden indicator pops in from zero scale. One that is already visible pulses to 1.2
        // over 0.3 seconds, then settles back to 1 over 0.1.
        if (goRecving.activeInHierarchy == false)
        {
            goRecving.SetActive(true);
            goRecving.transform.localScale = Vector3.zero;
            LeanTween.scale(goRecving, Vector3.one, 0.5f).setEase(animScale);
            goFxRecving.SetActive(true);
        }
        else
        {
            goFxRecving.SetActive(true);

            LeanTween.scale(goRecving, Vector3.one * 1.2f, 0.3f).setEase(animScale).setOnComplete(() =>
            {
                LeanTween.scale(goRecving, Vector3.one, 0.1f);
            });
        }
    }

    /// <summary>
    /// Tutorial send: a single pooled counter with a fixed count of 3 under the first slot's
    /// anchor, with no color matching.
    /// </summary>
    void FTUEZAPRunSending()
    {
        GameObject objSending = new GameObject();
        objSending = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Prefabs/UI/ZapSendCount"));
        objSending.transform.SetParent(goSending[0].transform, false);
        UIFlyingZap uiFlying = objSending.GetComponent<UIFlyingZap>();
        uiFlying.zapCount = 3;
    }

    void RunSending(List<int> chargeGems)
    {
        GameObject[] objSending = new GameObject[3];
        int[] slotZap = new int[3];

        // matchcase 1, 2 and 3 mean exactly one pair of slots shares a color (0 and 1, 0 and 2, 1
        // and 2), 4 means all three match, and 0 means all three differ.
        int matchcase = 0;
        int charge = 0;

        if (slotElement[0] == slotElement[1] && slotElement[0] != slotElement[2])
        {
            matchcase = 1;
        }
        else if (slotElement[0] == slotElement[2] && slotElement[0] != slotElement[1])
        {
            matchcase = 2;
        }
        else if (slotElement[1] == slotElement[2] && slotElement[0] != slotElement[1])
        {
            matchcase = 3;
        }
        else if (slotElement[0] == slotElement[1] && slotElement[0] == slotElement[2])
        {
            matchcase = 4;
        }

        // Gems of the shared color build a common charge, and a gem of the odd slot's color goes
        // straight to that slot. When all three slots match, every gem counts as charge whatever
        // its color. When all differ, each gem goes to the slot of its own color. Gems that match
        // no slot are dropped.
        for (int i = 0; i < chargeGems.Count; i++)
        {
            switch (matchcase)
            {
                case 1:
                    {
                        if (chargeGems[i] == slotElement[0]) // 1&2
                        {
                            charge += 1;
                        }
                        else if (chargeGems[i] == slotElement[2]) //3
                        {
                            slotZap[2] += 1;
                        }
                    }
                    break;
                case 2:
                    {
                        if (chargeGems[i] == slotElement[0]) // 1&3
                        {
                            charge += 1;
                        }
                        else if (chargeGems[i] == slotElement[1]) //2
                        {
                            slotZap[1] += 1;
                        }
                    }
                    break;
                case 3:
                    {
                        if (chargeGems[i] == slotElement[0]) //1
                        {
                            slotZap[0] += 1;
                        }
                        else if (chargeGems[i] == slotElement[1]) //2&3
                        {
                            charge += 1;
                        }
                    }
                    break;
                case 4:
                    {
                        charge += 1;
                    }
                    break;
                default:
                    {
                        if (chargeGems[i] == slotElement[0])
                        {
                            slotZap[0] += 1;
                        }
                        else if (chargeGems[i] == slotElement[1])
                        {
                            slotZap[1] += 1;
                        }
                        else if (chargeGems[i] == slotElement[2])
                        {
                            slotZap[2] += 1;
                        }
                    }
                    break;
            }
        }

        // Integer division splits the charge: a pair halves it and a full match divides it by
        // three. For example, 5 charge in a pair gives 2 each, and matchcase 0 leaves it at 0.
        int charge_Val = 0;
        switch (matchcase)
        {
            case 1 : charge_Val = charge / 2; break;
            case 2: charge_Val = charge / 2; break;
            case 3: charge_Val = charge / 2; break;
            case 4: charge_Val = charge / 3; break;
        }


        // The shared charge goes only to the matched slots at or after the current creature slot,
        // split evenly among them, or all of it to one slot when just one qualifies. Example: all
        // three match with 7 charge and current slot 1, so slots 1 and 2 get 3 each. With the pair
        // 0 and 1 and current slot 2, no slot qualifies and only the odd slot's count remains.
        int currentCreatureSlot = SceneSingleton<PlayStage>.Instance.CurrentCreatureSlot;

        switch (matchcase)
        {
            case 1:
                {
                    switch (currentCreatureSlot)
                    {
                        case 0:
                            {
                                slotZap[0] = charge_Val;
                                slotZap[1] = charge_Val;
                            } break;
                        case 1:
                            {
                                slotZap[1] = charge; ;
                            } break;
                    }
                }break;
            case 2:
                {
                    switch (currentCreatureSlot)
                    {
                        case 0:
                            {
                                slotZap[0] = charge_Val;
                                slotZap[2] = charge_Val;
                            }
                            break;
                        default:
                            {
                                slotZap[2] = charge;
                            }
                            break;
                    }
                }
                break;
            case 3:
                {
                    switch (currentCreatureSlot)
                    {
                        default:
                            {
                                slotZap[1] = charge_Val;
                                slotZap[2] = charge_Val;                                
                            }
                            break;
                        case 2:
                            {
                                slotZap[2] = charge; ;
                            }
                            break;
                    }
                }
                break;
            case 4:
                {
                    switch (currentCreatureSlot)
                    {
                        case 0:
                            {
                                slotZap[0] = charge_Val;
                                slotZap[1] = charge_Val;
                                slotZap[2] = charge_Val;
                            }
                            break;
                        case 1:
                            {
                                slotZap[1] = charge / 2;
                                slotZap[2] = charge / 2;
                            }
                            break;
                        case 2:
                            {
                                slotZap[2] = charge;
                            }
                            break;
                    }
                }
                break;
        }

        // Each slot with a nonzero count gets a pooled ZapSendCount counter parented under that
        // slot's anchor, keeping its local layout, and set to show that count.
        for (int i = 0; i <= 2; i++)
        {
            if (slotZap[i] != 0)
            {
                objSending[i] = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Prefabs/UI/ZapSendCount"));
                objSending[i].transform.SetParent(goSending[i].transform, false);
                UIFlyingZap uiFlying = objSending[i].GetComponent<UIFlyingZap>();
                uiFlying.zapCount = slotZap[i];
            }
        }
    }

    /// <summary>
    /// A second call before the close replaces the stored callback. The close is scheduled by
    /// method name, so renaming RunScreenAlertClose silently stops both the callback and the hide.
    /// </summary>
    void RunScreenAlert(OnPopupClose callback)
    {
        _alertCallback = callback;
        goRedScreen.SetActive(true);
        Invoke("RunScreenAlertClose", 0.3f);
    }
    /// <summary>
    /// Runs 0.3 seconds after RunScreenAlert and calls the callback before hiding the red screen.
    /// </summary>
    void RunScreenAlertClose()
    {
        if (_alertCallback != null)
        {
            _alertCallback();
        }
        goRedScreen.SetActive(false);
    }
    /// <summary>
    /// Same 0.3-second red flash as RunScreenAlert but with no callback; the close is also looked
    /// up by method name.
    /// </summary>
    void RunScreenAlertImmediate()
    {
        goRedScreen.SetActive(true);
        
        Invoke("RunScreenAlertCloseImmediate", 0.3f);
    }
    void RunScreenAlertCloseImmediate()
    {
        goRedScreen.SetActive(false);
    }
    #endregion
}
