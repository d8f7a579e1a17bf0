/*
 * Fills one ability card from PowerUpData for the current level and, when powerupNext is set, the
 * next level, previewing what an upgrade would change. _isActive picks the layout: passive
 * abilities show either a plain description or their variable value, active ones show variable and
 * charge panels. _enoughCreature and the presence of next-level data decide whether changes get
 * highlighted with the jump animation. For active abilities each changed stat is also appended as
 * a ChangeItem to the list passed to Reload, which this code only appends to and never clears.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPowerupDesc : MonoBehaviour
{
    [Header("[ Ability Info ]")]
    public string powerupName;
    public string powerupNext;
    public int creatureLv ;
    public Image iconBg;
    public Image icon;
    public TextMeshProUGUI title;

    [Header("[ Stats ]")]
    public GameObject goVariable;

    public TextMeshProUGUI variableCurrent;
    public TextMeshProUGUI variableDesc;
    public GameObject lvlUpVariable;
    public Animator lvlUpVarAnimator;

    public GameObject goCharge;
    public TextMeshProUGUI chargeCurrent;
    public GameObject lvlUpCharge;
    public Animator lvlUpChargeAnimator;

    [Header("[ Locked ]")]
    public GameObject goLocked;
    public GameObject goLockedText;
    public TextMeshProUGUI locked;

    public Color colorUpgradeReady;
    public Color colorNoUpgrade;

    public Image variableBg;
    public Image chargeBg;

    /// <summary>
    /// True selects the active-ability layout with charge; false the passive layout.
    /// </summary>
    public bool _isActive;

    [Header("[ Tooltips ]")] 
    public GameObject goStats;

    public GameObject goDescription;
    public TextMeshProUGUI descText;
    private bool _infoDisplayed;

    public Image abilityBG;

    public Color statColor;

    public Color descColor;

    public GameObject infoIcon;

    private PowerUpData pData;
    private PowerUpData pNextData;

    /// <summary>
    /// When false, every branch shows only current values, with no upgrade highlight and no
    /// ChangeItem.
    /// </summary>
    public bool _enoughCreature = true;
    
    /// <summary>
    /// If the current data is missing the method returns before touching the card. Stats and
    /// description objects are switched on first; each branch then hides what it does not use.
    /// </summary>
    public void Reload(List<ChangeItem> upgradeChanges)
    {
        pData = PowerUpData.Get(powerupName);
        pNextData = null;
        if(powerupNext != null)
        {
            pNextData = PowerUpData.Get(powerupNext);
        }

        if (pData == null)
        {
            return;
        }
        goStats.SetActive(true);
        descText.text = pData.Desc;
        goDescription.SetActive(true);
        abilityBG.color = descColor;
        // Icons are loaded as Image prefabs from Resources and only their sprite is copied.
        var iconBgImage = Resources.Load<Image>(pData.iconBg);
        iconBg.overrideSprite = iconBgImage.sprite;
        var iconImage = Resources.Load<Image>(pData.iconSymbol);
        icon.overrideSprite = iconImage.sprite;
        title.text = pData.Title;

        switch (_isActive)
        {
            // Passive with a variable of 0: text-only card.
            case false when pData.variable == 0:
                goVariable.SetActive(false);
                goDescription.SetActive(true);
                descText.text = pData.Desc;
                break;

            // Passive with a value: the value replaces the description; passive abilities never
            // add a ChangeItem.
            case false:
                goDescription.SetActive(false);
                goVariable.SetActive(true);

                if (_enoughCreature && pNextData != null)
                {
                    if (pNextData.variable != pData.variable)
                    {
                        lvlUpVariable.SetActive(true);
                        lvlUpVarAnimator.Play("Jump");
                        // Values over 99 show as value/100 with a percent sign, so 250 shows as
                        // 2.5%; on this path the next level's value decides the format while the
                        // current value is displayed.
                        if (pNextData.variable > 99)
                        {
                            variableCurrent.text =
                                $"<color=yellow>{(pData.variable / 100f)}%</color>";
                        }
                        else
                        {
                            variableCurrent.text = $"<color=yellow>{pData.variable}</color>";
                        }


                        // While an upgrade is pending the stat label comes from the next level.
                        variableDesc.text = pNextData.StatDesc;
                        variableBg.color = colorUpgradeReady;
                    }
                    else
                    {
                        lvlUpVariable.SetActive(false);
                        if (pData.variable > 99)
                        {
                            variableCurrent.text = $"<color=white>{pData.variable / 100f}%</color>";
                        }
                        else
                        {
                            variableCurrent.text = $"<color=white>{pData.variable}</color>";
                        }

                        variableDesc.text = pData.StatDesc;
                        variableBg.color = colorNoUpgrade;
                    }
                }
                else
                {
                    lvlUpVariable.SetActive(false);
                    if (pData.variable > 99)
                    {
                        variableCurrent.text = $"<color=white>{pData.variable / 100f}%</color>";
                    }
                    else
                    {
                        variableCurrent.text = $"<color=white>{pData.variable}</color>";
                    }

                    variableDesc.text = pData.StatDesc;
                    variableBg.color = colorNoUpgrade;
                }

                break;

            default:
            {
                switch (pData.variable)
                {
                    // Active with no variable: the variable panel shows the charge under a fixed
                    // charge label and the charge panel is hidden.
                    case 0:
                        goVariable.SetActive(true);
                        goCharge.SetActive(false);

                        variableDesc.text = LocalizationData.Get("POWERUP_DESC_CHARGE");
                        if (pNextData != null)
                        {
                            if (pNextData.charge != pData.charge && _enoughCreature)
                            {
                                lvlUpVariable.SetActive(true);
                                lvlUpVarAnimator.Play("Jump");
                                variableCurrent.text = $"<color=yellow>{pData.charge}</color>";
                                variableBg.color = colorUpgradeReady;
                                // The charge ChangeItem carries the gem type instead of a
                                // background icon.
                                var change = new ChangeItem();
                                change.iconName = pData.iconSymbol;
                                change.iconBg = null;
                                change.gemType = pData.icon;
                                change.prevValue = $"{pData.charge}";
                                change.newValue = $"<color=yellow>{pNextData.charge}</color>";
                                upgradeChanges.Add(change);
                            }
                            else
                            {
                                lvlUpVariable.SetActive(false);
                                variableCurrent.text = $"<color=white>{pData.charge}</color>";
                                variableBg.color = colorNoUpgrade;
                            }
                        }
                        else
                        {
                            lvlUpVariable.SetActive(false);
                            variableCurrent.text = $"<color=white>{pData.charge}</color>";
                            variableBg.color = colorNoUpgrade;
                        }

                        break;

                    default:
                        goVariable.SetActive(true);
                        goCharge.SetActive(true);

                        // Both panels are visible and each stat is compared on its own, so one
                        // call can add zero, one or two ChangeItems.
                        if (_enoughCreature && pNextData != null)
                        {
                            if (pNextData.variable != pData.variable)
                            {
                                lvlUpVariable.SetActive(true);
                                lvlUpVarAnimator.Play("Jump");
                                // Current value in white followed by the signed difference: 10 to
                                // 13 shows 10+3 in yellow, 10 to 8 shows 10-2 in red; the +#;-#;0
                                // format supplies the sign.
                                variableCurrent.text =
                                    $"<color=white>{pData.variable}</color><color={((pNextData.variable - pData.variable > 0) ? "yellow" : "red")}>{pNextData.variable - pData.variable:+#;-#;0}</color>";
                                var change = new ChangeItem();
                                change.iconName = pData.iconSymbol;
                                change.iconBg = pData.iconBg;
                                change.gemType = null;
                                change.prevValue = $"{pData.variable}";
                                change.newValue = $"<color=yellow>{pNextData.variable}</color>";
                                upgradeChanges.Add(change);
                                variableDesc.text = pNextData.StatDesc;
                                variableBg.color = colorUpgradeReady;
                            }
                            else
                            {
                                lvlUpVariable.SetActive(false);
                                variableCurrent.text = $"<color=white>{pData.variable}</color>";
                                variableDesc.text = pData.StatDesc;
                                variableBg.color = colorNoUpgrade;
                            }

                            // Charge colours are inverted: a rise is red and a drop is yellow, so
                            // 5 to 4 shows 5-1 in yellow. A charge change also gives the variable
                            // description and background the upgrade look even when the variable
                            // is unchanged.
                            if (pData.charge != pNextData.charge)
                            {
                                lvlUpCharge.SetActive(true);
                                lvlUpChargeAnimator.Play("Jump");
                                chargeCurrent.text =
                                    $"<color=white>{pData.charge}</color><color={((pNextData.charge - pData.charge > 0) ? "red" : "yellow")}>{pNextData.charge - pData.charge:+#;-#;0}</color>";
                                chargeBg.color = colorUpgradeReady;
                                var change = new ChangeItem();
                                change.iconName = pData.iconSymbol;
                                change.iconBg = null;
                                change.gemType = pData.icon;
                                change.prevValue = $"{pData.charge}";
                                change.newValue =
                                    $"<color={((pNextData.charge - pData.charge > 0) ? "red" : "yellow")}>{pNextData.charge}</color>";
                                upgradeChanges.Add(change);
                                variableDesc.text = pNextData.StatDesc;
                                variableBg.color = colorUpgradeReady;
                            }
                            else
                            {
                                lvlUpCharge.SetActive(false);
                                chargeCurrent.text = $"<color=white>{pData.charge}</color>";
                                chargeBg.color = colorNoUpgrade;
                            }
                        }
                        else
                        {
                            // No preview: both panels show current values with neutral colours.
                            lvlUpVariable.SetActive(false);
                            lvlUpCharge.SetActive(false);
                            variableCurrent.text = $"<color=white>{pData.variable}</color>";
                            variableDesc.text = pData.StatDesc;
                            variableBg.color = colorNoUpgrade;
                            chargeCurrent.text = $"<color=white>{pData.charge}</color>";
                            chargeBg.color = colorNoUpgrade;
                        }

                        break;
                }

                break;
            }
        }
    }
}
