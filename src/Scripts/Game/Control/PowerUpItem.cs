/*
 * Runs one power-up slot in the play HUD. SetCreature loads the creature's active and passive
 * data, icons and charge threshold, then either locks the slot or subscribes to that creature
 * type's charge event. Points from that event build up in OnScored until the threshold, when
 * ActivePowerUp shows the ready state and reports it over the network. UsePowerUp, reached from
 * OnUsePressed, records this slot in the static Current, Last and CurrentAbility fields shared by
 * all slots, asks the controller to fade all slots, and sends or delays the attack.
 * CompletePowerUp rearms the gauge, and RunComplete clears the shared state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class PowerUpItem : MonoBehaviour
{
    public PowerUpSlot slot;

    public PowerUpData activeData;
    public PowerUpData passiveData;

    [Header("[ Normal ]")]
    public GameObject goNormal;

    [Header("[ Icon ]")]
    public Transform tfIcon;
    public Image iconBG;
    public Image icon;

    public GameObject goReady;
    public Image gauge;
    public TextMeshProUGUI gaugeText;

    public GameObject goActive;

    [Header("[ Collect ]")]
    [Tooltip("Target Object Collecting")]
    public GameObject goCollect;
    public int itemColor;

    [Header("[ Play ]")]
    public RectTransform rtGauge;
    public float delayStart;
    /// <summary>
    /// Points needed for a full charge; 15 until SetCreature replaces it with the active data's
    /// charge value.
    /// </summary>
    private int _chargeScore = 15;
    /// <summary>
    /// Set only for unlocked creatures and stays empty when the slot is locked, so OnDisable skips
    /// the unsubscribe in that case.
    /// </summary>
    private string _chargeEvent = string.Empty;

    [Header("[ Gray ]")]
    public GameObject goGray;
    public Item useItem;

    /// <summary>
    /// Shared by every slot: UsePowerUp sets Current and CurrentAbility and RunComplete clears
    /// them, while Last keeps the most recently used slot.
    /// </summary>
    public static PowerUpItem Current = null;
    public static PowerUpItem Last = null;
    public static int CurrentAbility = 0;

    public static Color COLOR_WIND = new Color32(204, 141, 255, 255);
    public static Color COLOR_LIFE = new Color32(191, 251, 86, 255);
    public static Color COLOR_WARMTH = new Color32(255, 89, 104, 255);
    public static Color COLOR_SOLAR = new Color32(255, 245, 59, 255);
    public static Color COLOR_WATER = new Color32(0, 208, 233, 255);
    public static Color COLOR_EARTH = new Color32(255, 157, 39, 255);

    /// <summary>
    /// Real charge points; _totalScoreInAdvance is a separate running estimate used only by
    /// IsNextFullCharge, and both reset on enable and on use.
    /// </summary>
    private int _totalScore;
    private int _totalScoreInAdvance;
    /// <summary>
    /// 1 while the power-up is charged and ready, 0 otherwise; it gates ActivePowerUp so readiness
    /// fires once per cycle.
    /// </summary>
    private int _amount;

    private int _creatureLv;

    private GameObject _objLockActive;
    private GameObject _objLockPassive;

    private bool _activeLocked;

    private Animator _slotAnimator;
    private CanvasGroup _canvasGroup;

    private HPData _hpData;

    /// <summary>
    /// False when the slot is inactive in the hierarchy or SetCreature found the creature below the
    /// unlock level.
    /// </summary>
    public bool IsAvailable
    {
        get
        {
            if (!gameObject.activeInHierarchy)
            {
                return false;
            }

            return (_activeLocked == false);
        }
    }

    public bool IsFullCharged
    {
        get
        {
            return (_amount == 1 ? true : false);
        }
    }

    private void Awake()
    {
        _slotAnimator = goNormal.GetComponent<Animator>();
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    private void OnEnable()
    {
        // Counters reset on each enable, but the charge event subscription is made only in
        // SetCreature, not here.
        _totalScore = 0;
        _totalScoreInAdvance = 0;
        _amount = 0;
        gauge.fillAmount = 0;

        // Invoke finds the method by its name, so renaming RunEnter means updating this string.
        Invoke("RunEnter", delayStart);
    }

    private void RunEnter()
    {
        transform.DOScale(Vector3.one, 0.5f).OnComplete(() =>
        {
            MaximizeGauge();
        });
    }

    void MaximizeGauge()
    {
    }

    void MinimizeGauge()
    {
    }

    private void OnDisable()
    {
        if (!string.IsNullOrEmpty(_chargeEvent))
        {
            // After this a disabled and re-enabled slot gets no charge events until SetCreature
            // runs again.
            UnityEventManager.StopListeningIntEvent(_chargeEvent, OnScored);
        }

        UnityEventManager.StopListening("CompletePrompt", OnCompletePrompt);
    }

    private void OnScored(int nScore)
    {
        _totalScore += nScore;

        // Example with a charge of 15: scores of 6 and then 10 give totals of 6 and 16. The first
        // shows 9, and the second crosses the threshold, after which ActivePowerUp replaces the
        // text with 0 and hides it.
        if (_totalScore >= _chargeScore)
        {
            gaugeText.text = string.Format("{0}", _chargeScore - _totalScore);
            ActivePowerUp();
        }
        else
        {
            gaugeText.text = string.Format("{0}", _chargeScore - _totalScore);
        }
    }

    void OnCompletePrompt()
    {
        SceneSingleton<PowerUpController>.Instance.UnFadeAllPowerupSlots();
    }

    void ActivePowerUp()
    {
        // Only the first crossing per cycle plays audio, opens the FTUE step and notifies the
        // network; further scores while charged do nothing here until CompletePowerUp sets _amount
        // back to 0.
        if (_amount == 0)
        {
            AudioManager.Instance.AbilityChargedAudio();
            int step = (int)FTUEStepGroup.POWERUP_READY;
            FTUEPopup.Open((FTUEStepGroup)step, delegate(bool success)
            {
            });

            goActive.SetActive(true);
            gauge.gameObject.SetActive(false);
            gaugeText.enabled = false;
            gaugeText.text = string.Format("{0}", 0);

            _amount = 1;

            MinimizeGauge();

            goReady.SetActive(true);
            NetworkSender.SendAbility(slot, itemColor);
        }
    }

    /// <summary>
    /// Predicts charging without touching the real total. Each call adds the controller's charge
    /// score for one unit and returns true only on the call that reaches the threshold; after that,
    /// calls return false until UsePowerUp or OnEnable resets the estimate.
    /// </summary>
    public bool IsNextFullCharge()
    {
        if (_totalScoreInAdvance >= _chargeScore)
        {
            return false;
        }

        int score = SceneSingleton<PowerUpController>.Instance.GetChargeScore(itemColor, 1);
        _totalScoreInAdvance += score;

        if (_totalScoreInAdvance >= _chargeScore)
        {
            return true;
        }

        return false;
    }

    public void AddScoreByAmount(int nAmount)
    {
        // Treats nAmount as a percentage of the full charge, using integer division: a charge of
        // 15 and 50 give 750 / 100 = 7 points.
        int score = (_chargeScore * nAmount / 100);
        OnScored(score);
    }

    public void SetFade(float endVal)
    {
        if (_canvasGroup != null)
        {
            _canvasGroup.DOFade(endVal, 0.5f);
        }
    }

    public void SetCreature(CreatureData pCreature)
    {
        // A missing creature or an unknown active power-up hides the slot instead of configuring
        // it.
        if (pCreature == null)
        {
            gameObject.SetActive(false);
            return;
        }

        PowerUpData activeData = PowerUpData.Get(pCreature.active);
        if (activeData == null)
        {
            gameObject.SetActive(false);
            return;
        }

        _creatureLv = pCreature.level;

        this.activeData = activeData;
        this.passiveData = PowerUpData.Get(pCreature.passive);
        _chargeScore = activeData.charge;

        var powerUp = Resources.Load<GameObject>(this.activeData.iconSymbol);
        if (powerUp != null)
        {
            this.icon.overrideSprite = powerUp.GetComponent<Image>().sprite;
        }

        var powerUpBg = Resources.Load<GameObject>(this.activeData.iconBg);
        if (powerUpBg != null)
        {
            this.iconBG.overrideSprite = powerUpBg.GetComponent<Image>().sprite;
        }
        
        this.gauge.overrideSprite = Configure.DataToSprite(pCreature.type);

        this.gaugeText.text = string.Format("{0}", this.activeData.charge);
        this.gaugeText.enabled = true;

        // Locked slots keep their charge text but never subscribe to the charge event, so they
        // cannot fill, and IsAvailable reports them unavailable.
        if (_creatureLv < activeData.unlock_level)
        {
            if (_objLockActive == null)
            {
                this.icon.gameObject.SetActive(false);
            }

            _activeLocked = true;
            transform.localScale = Vector3.one;
            MinimizeGauge();
        }
        else
        {
            itemColor = Configure.DataToChargeItemColor(pCreature.type);
            // The name is Charge_ followed by the creature type; only triggers of that exact name
            // charge this slot.
            _chargeEvent = string.Format("Charge_{0}", pCreature.type);
            UnityEventManager.StartListeningIntEvent(_chargeEvent, OnScored);
            UnityEventManager.StartListening("CompletePrompt", OnCompletePrompt);
        }
    }

    public void RetractActiveAbilitySlot()
    {
        goActive.SetActive(false);
        gauge.gameObject.SetActive(false);
        gaugeText.enabled = false;
        goReady.SetActive(false);
        MaximizeGauge();
    }

    public void UsePowerUp()
    {
        // Charge progress restarts here, but _amount stays 1 until CompletePowerUp, so
        // ActivePowerUp cannot fire again in between.
        _totalScore = 0;
        _totalScoreInAdvance = 0;
        Current = this;
        Last = this;

        PowerUpItem.CurrentAbility = this.activeData.type;
        RetractActiveAbilitySlot();

        SceneSingleton<PowerUpController>.Instance.FadeAllPowerupSlots();
        UnityEventManager.TriggerIntEvent("StartPowerUp", (int)slot);
        
        // Type 102 is sent at once and skips the CompletePowerUp event. Attackable types are sent
        // after a 1.8 second coroutine, 107 blocks the attack popup locally, and the rest are sent
        // at once.
        switch (activeData.type)
        {
            case 102:
                NetworkSender.SendPowerUpAttack(102, itemColor, activeData.variable);
                break;
            default:
                if ( Ability.Attackable( activeData.type ) )
                {
                    StartCoroutine(RunSendPowerUpAttack(activeData.type, activeData.variable, 1.8f));
                }
                else if ( activeData.type == 107 )
                {
                    AttackPopup.BlockAttack();
                }
                else 
                {
                    NetworkSender.SendPowerUpAttack(activeData.type, itemColor, activeData.variable);
                }

                UnityEventManager.TriggerEvent("CompletePowerUp");
                break;
        }
    }

    IEnumerator RunSendPowerUpAttack(int nType, int nValue, float duration)
    {
        // The coroutine runs on this component, so deactivating the slot during the wait stops it
        // and neither the send nor the SwapLock release happens.
        yield return new WaitForSeconds(duration);

        NetworkSender.SendPowerUpAttack(nType, itemColor, nValue);

        SwapLock.Local = false;
    }

    public void CompletePowerUp()
    {
        _amount = 0;
        goActive.SetActive(false);
        gauge.gameObject.SetActive(true);

        gaugeText.enabled = true;
        gaugeText.text = string.Format("{0}", this.activeData.charge);

        StartCoroutine(RunComplete());
    }

    IEnumerator RunComplete()
    {
        // For type 102 the coroutine finishes within StartCoroutine, in the same frame; other
        // types clear the shared state 0.1 seconds later.
        if (CurrentAbility != 102)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (useItem != null)
        {
            useItem.DestroyAbility();
        }

        CurrentAbility = 0;
        Current = null;
    }

    public void PlayBounce()
    {
        if (gameObject.activeInHierarchy == false)
        {
            return;
        }
        
        if (_slotAnimator != null)
        {
            _slotAnimator.SetTrigger("Bounce");
        }
    }

    public void OnUsePressed()
    {
        AudioManager.Instance.ButtonClickAudio();
        SceneSingleton<PlayStage>.Instance.dropTime = 1;
        UsePowerUp();
    }
}
