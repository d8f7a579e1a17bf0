/*
 * Runs an AI opponent's charge-based power-up slot. SetCreature configures it from creature data
 * and subscribes to a per-type charge event and to "AIUserSwap". Incoming score fills the gauge,
 * and a full gauge grants one charge, rolls a wait measured in swaps, and notifies the network.
 * UsePowerUp publishes this slot through the static fields and sends or applies the effect.
 * CompletePowerUp spends the charge and clears those statics.
 */
using UnityEngine;
using UnityEngine.UI;

public class AIPowerUpItem : MonoBehaviour
{
    /// <summary>
    /// Set together with CurrentAbility in UsePowerUp, and cleared only when CompletePowerUp spends
    /// the last charge.
    /// </summary>
    public static AIPowerUpItem Current;
    public static int CurrentAbility;
    public PowerUpSlot slot;
    public PowerUpData activeData;
    public PowerUpData passiveData;
    public Image icon;
    public Image gauge;
    public int itemColor;
    public AItem useItem;

    private int _totalScore;
    private int _amount;
    private int _creatureLv;
    private int _waitSkillTurn;

    private string _chargeEvent;
    /// <summary>
    /// Used until SetCreature replaces it with the creature's charge value.
    /// </summary>
    private int _chargeScore                            = 15;

    public bool IsActive => _amount > 0 ? true : false;
    public bool CanAIUse => _amount > 0 && _waitSkillTurn == 0 ? true : false;


    private void OnEnable()
    {
        _totalScore                                     = 0;
        _amount                                         = 0;
        gauge.fillAmount                                = 0f;
    }
    private void OnDisable()
    {
        UnityEventManager.StopListeningIntEvent(_chargeEvent, OnScored);
        UnityEventManager.StopListeningIntEvent("AIUserSwap", OnAIUserSwap);
    }

    private void OnScored(int nScore)
    {
        _totalScore                                    += nScore;

        // For example, with a charge of 15 and a total of 12, the gauge is 0.8; another 6 points
        // gives 18/15 = 1.2, which counts as full.
        float currentGauge                             = (float)_totalScore / (float)_chargeScore;
        gauge.fillAmount                               = currentGauge;

        // This runs on every score received while full, but ActivePowerUp ignores it while a
        // charge is held, so charges never stack past one.
        if(currentGauge>= 1.0f)
        {
            ActivePowerUp();
        }
    }
    private void ActivePowerUp()
    {
        if (_amount == 0)
        {
            _amount                                         = 1;
            // Without AiData, _waitSkillTurn keeps whatever value it already had.
            if (AiData.Current != null)
            {
                _waitSkillTurn = UnityRandom.Range(AiData.Current.skill_min, AiData.Current.skill_max);
            }

            NetworkSender.SendAbilityAI(slot, itemColor);
        }
    }

    public void AddScoreByAmount(int nAmount)
    {
        // This is an integer percentage of the charge: 15 * 50 / 100 = 7, and the fraction is
        // dropped.
        int addedScore                                  = _chargeScore * nAmount / 100;
        OnScored(addedScore);
    }
    
    public void SetCreature(CreatureData pCreature)
    {
        if (pCreature == null)
        {
            gameObject.SetActive(false);
            return;
        }

        var pData                                       = PowerUpData.Get(pCreature.active);
        if (pData == null)
        {
            gameObject.SetActive(false);
            return;
        }
        _creatureLv                                     = pCreature.level;
        activeData                                      = pData;
        passiveData                                     = PowerUpData.Get(pCreature.passive);
        _chargeScore                                    = pData.charge;
        var spriteRenderer                              = Resources.Load<SpriteRenderer>(pCreature.icon);

        if (spriteRenderer != null)
        {
            icon.overrideSprite                         = spriteRenderer.sprite;
        }

        Color color                                     = Configure.DataToChargeColor(pCreature.type);
        gauge.color                                     = color;
        itemColor                                       = Configure.DataToChargeItemColor(pCreature.type);

        // The event name includes the creature type, so this slot only gains score from charges of
        // its own type.
        _chargeEvent                                    = $"AI_Charge_{pCreature.type}";
        UnityEventManager.StartListeningIntEvent(_chargeEvent, OnScored);

        UnityEventManager.StartListeningIntEvent("AIUserSwap", OnAIUserSwap);
    }
    /// <summary>
    /// Reads passiveData and _creatureLv, so it depends on SetCreature having run first.
    /// </summary>
    public bool IsLockedSidelineAbility => _creatureLv < passiveData.unlock_level ? true : false;

 
    public void UsePowerUp()
    {
        _totalScore                                     = 0;
        CurrentAbility                                  = activeData.type;
        Current                                         = this;

        gauge.fillAmount                                = 0f;
        // Type 102 only sends the attack and does not call CompletePowerUp here, so Current and
        // CurrentAbility stay set until it is called elsewhere.
        if(activeData.type == 102) //STR
        {
            NetworkSender.SendPowerUpAttackAI(activeData.type,itemColor,activeData.variable);
        }
        else if (activeData.type == 107) //BLOCK ATTACK
        {
            AttackPopup.BlockAttack();
            CompletePowerUp();
        }
        else
        {
            NetworkSender.SendPowerUpAttackAI(activeData.type, itemColor, activeData.variable);
            CompletePowerUp();
        }
    }

    public void CompletePowerUp()
    {
        // ActivePowerUp only ever sets _amount to 1, so one call normally falls through to the
        // reset below.
        _amount--;
        if (_amount > 0)
        {
            return;
        }
        CurrentAbility                                  = 0;
        Current                                         = null;
        if(useItem!=null)
        {
            useItem.DestroyAbility();
        }
    }

    private void OnAIUserSwap(int swapCount)
    {
        // The guard stops the counter at zero, which is the value CanAIUse requires.
        if(_waitSkillTurn>0)
        {
            _waitSkillTurn--;
        }
    }
}
