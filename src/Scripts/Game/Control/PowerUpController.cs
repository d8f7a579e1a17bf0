/*
 * Runs up to three creature power-up slots in a match: it slides their slot tweens in and out,
 * fades them while an ability plays, and turns each creature's passive data into match bonuses.
 * Init resets the breaker and reward counters and sets even gem odds, then applies every shown
 * slot's passive through AddSidelineAbility, and last rebuilds the running totals that
 * GetRandomGem and GetRandomItem draw against. Chances are kept in parts of 10000, and affinity
 * bonuses raise charge in GetChargeScore. OnInit subscribes to the CompletePowerUp and
 * StartPowerUp events, and OnClose unsubscribes them.
 */
using System.Collections.Generic;
using UnityEngine;

public class PowerUpController : SceneSingleton<PowerUpController>
{
    public GameObject goSlot;
    public TweenPosition[] twPowerUpItemSlot;
    public PowerUpItem[] powerUpItems;
    public UIPowerupPrompt[] prompts;
    public AttackPopup attackPopup;

    /// <summary>
    /// Bonus rate per item color, keyed 1 to 6 by passive types 200 to 205, in parts of 10000;
    /// GetChargeScore looks it up by itemColor.
    /// </summary>
    private Dictionary<int, int> _affinitys = new Dictionary<int, int>();
    /// <summary>
    /// Spawn weight per gem index 0 to 5, in parts of 10000, matched to gem types through
    /// ItemDef.Get.
    /// </summary>
    private List<int> _spawnGemProbs = new List<int>();
    /// <summary>
    /// Running totals of _spawnGemProbs that GetRandomGem compares against its draw; it must be
    /// rebuilt by CalculateSpawnGems after any weight change.
    /// </summary>
    private List<int> _spawnGemProbSums = new List<int>();
    /// <summary>
    /// Chance in parts of 10000 that GetRandomItem turns a gem into a line gem; _spawnBombBreaker
    /// does the same for bomb gems.
    /// </summary>
    private int _spawnLineBreaker;
    private int _spawnBombBreaker;
    private int _rewardBonus;
    /// <summary>
    /// Gem types whose weight was changed, one entry per change, so that GetRandomGem logs their
    /// spawns.
    /// </summary>
    private List<ITEM_TYPE> _addedSpawnGem = new List<ITEM_TYPE>();

    /// <summary>
    /// Sum of the variable of every type 213 passive applied since the last Init.
    /// </summary>
    public int RewardBonus
    {
        get
        {
            return _rewardBonus;
        }
    }

    protected override void OnInit()
    {
        SetToStartingPosition();

        UnityEventManager.StartListening("CompletePowerUp", OnPowerUpCompleted);
        UnityEventManager.StartListeningIntEvent("StartPowerUp", OnPowerUpStarted);
    }

    protected override void OnClose()
    {
        UnityEventManager.StopListening("CompletePowerUp", OnPowerUpCompleted);
        UnityEventManager.StopListeningIntEvent("StartPowerUp", OnPowerUpStarted);
    }

    /// <summary>
    /// Order matters: weights must be reset before passives change them, and the totals must be
    /// built only after all changes. Only the first three creatures are used, and slots past the
    /// list are hidden. A creature with null cData still has its slot's passiveData applied.
    /// </summary>
    public void Init(List<UserCreature> creatures)
    {
        _spawnLineBreaker = 0;
        _spawnBombBreaker = 0;
        _rewardBonus = 0;
        InitSpawnGems();

        for (int i = 0; i < 3; i++)
        {
            if (i >= creatures.Count)
            {
                powerUpItems[i].gameObject.SetActive(false);
            }
            else
            {
                CreatureData data = creatures[i].cData;
                if (data != null)
                {
                    powerUpItems[i].SetCreature(data);
                    prompts[i].SetInfo(data);
                }

                AddSidelineAbility(i, powerUpItems[i].passiveData);
            }
        }

        CalculateSpawnGems();
    }

    /// <summary>
    /// Turns the slot root on and plays each slot tween forward, skipping null entries.
    /// </summary>
    public void Show()
    {
        goSlot.SetActive(true);

        for (int i = 0; i < SceneSingleton<PowerUpController>.Instance.twPowerUpItemSlot.Length; i++)
        {
            TweenPosition position = SceneSingleton<PowerUpController>.Instance.twPowerUpItemSlot[i];

            if (position != null)
            {
                position.PlayForward();
            }
        }
    }

    /// <summary>
    /// Turns the slot root off and puts each tween back at its start, so the next Show plays from
    /// there.
    /// </summary>
    void SetToStartingPosition()
    {
        goSlot.SetActive(false);

        for (int i = 0; i < SceneSingleton<PowerUpController>.Instance.twPowerUpItemSlot.Length; i++)
        {
            TweenPosition position = SceneSingleton<PowerUpController>.Instance.twPowerUpItemSlot[i];

            if (position != null)
            {
                position.ResetToBeginning();
            }
        }
    }

    /// <summary>
    /// Plays the tweens backward but leaves goSlot active.
    /// </summary>
    public void Hide()
    {
        for (int i = 0; i < SceneSingleton<PowerUpController>.Instance.twPowerUpItemSlot.Length; i++)
        {
            TweenPosition position = SceneSingleton<PowerUpController>.Instance.twPowerUpItemSlot[i];

            if (position != null)
            {
                position.PlayReverse();
            }
        }
    }

    /// <summary>
    /// Moves this object to the end of its parent's child list; Back moves it to the front.
    /// </summary>
    public void Front()
    {
        transform.SetAsLastSibling();
    }

    public void Back()
    {
        transform.SetAsFirstSibling();
    }

    /// <summary>
    /// Checks every slot, including hidden ones.
    /// </summary>
    public bool IsPowerUpColor(int itemColor)
    {
        for (int i = 0; i < powerUpItems.Length; i++)
        {
            if (powerUpItems[i].itemColor == itemColor)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Six even weights of 1667 total 10002; each running total starts at 0.
    /// </summary>
    void InitSpawnGems()
    {
        _spawnGemProbs.Clear();
        _spawnGemProbSums.Clear();

        for (int i = 0; i < 6; i++)
        {
            _spawnGemProbs.Add(1667);
            _spawnGemProbSums.Add(0);
        }
    }

    /// <summary>
    /// In PvE, each removed gem is given minus its current weight, which sets it to 0 and shares a
    /// fifth of it with each of the other five gems: 1667 removed gives 0 to that gem and 1667 +
    /// 333 = 2000 to the rest, since integer division drops the remainder.
    /// </summary>
    void CalculateSpawnGems()
    {
        if (PlayManager.IsPvE && PvEData.Current.removeGems.Count > 0)
        {
            for (int i = 0; i < PvEData.Current.removeGems.Count; i++)
            {
                int nProb = _spawnGemProbs[ItemDef.GetIndex(PvEData.Current.removeGems[i])];
                AddSpawnRate(PvEData.Current.removeGems[i], -nProb);
            }
        }

        // From index 1 on, each total adds its own weight to the previous total; index 0 keeps the
        // value set in InitSpawnGems.
        for (int i = 0; i < 6; i++)
        {
            if (i == 0)
            {
                continue;
            }

            _spawnGemProbSums[i] = _spawnGemProbs[i] + _spawnGemProbSums[i - 1];
        }
    }

    /// <summary>
    /// Types 200 to 205 stack affinity for colors 1 to 6, 206 and 214 raise line and bomb chances,
    /// and 213 raises the reward bonus. Type 215 adds score to the next slot if there is one, 216
    /// sends variable attacks of this slot's color at once, and 207 to 212 raise one gem's spawn
    /// weight. Any other type does nothing.
    /// </summary>
    void AddSidelineAbility(int nSlot, PowerUpData pData)
    {
        if (pData == null)
        {
            return;
        }

        if (pData.type == 200)
        {
            if (_affinitys.ContainsKey(1))
            {
                _affinitys[1] += pData.variable;
            }
            else
            {
                _affinitys.Add(1, pData.variable);
            }
        }
        else if (pData.type == 201)
        {
            if (_affinitys.ContainsKey(2))
            {
                _affinitys[2] += pData.variable;
            }
            else
            {
                _affinitys.Add(2, pData.variable);
            }
        }
        else if (pData.type == 202)
        {
            if (_affinitys.ContainsKey(3))
            {
                _affinitys[3] += pData.variable;
            }
            else
            {
                _affinitys.Add(3, pData.variable);
            }
        }
        else if (pData.type == 203)
        {
            if (_affinitys.ContainsKey(4))
            {
                _affinitys[4] += pData.variable;
            }
            else
            {
                _affinitys.Add(4, pData.variable);
            }
        }
        else if (pData.type == 204)
        {
            if (_affinitys.ContainsKey(5))
            {
                _affinitys[5] += pData.variable;
            }
            else
            {
                _affinitys.Add(5, pData.variable);
            }
        }
        else if (pData.type == 205)
        {
            if (_affinitys.ContainsKey(6))
            {
                _affinitys[6] += pData.variable;
            }
            else
            {
                _affinitys.Add(6, pData.variable);
            }
        }
        else if (pData.type == 206)
        {
            _spawnLineBreaker += pData.variable;
        }
        else if (pData.type == 213)
        {
            _rewardBonus += pData.variable;
        }
        else if (pData.type == 214)
        {
            _spawnBombBreaker += pData.variable;
        }
        else if (pData.type == 215)
        {
            if (nSlot + 1 < powerUpItems.Length)
            {
                powerUpItems[nSlot + 1].AddScoreByAmount(pData.variable);
            }
        }
        else if (pData.type == 216)
        {
            List<int> colors = new List<int>();
            for (int i = 0; i < pData.variable; i++)
            {
                colors.Add(powerUpItems[nSlot].itemColor);
            }

            AttackPopup.Sending(colors);
        }
        else if (pData.type == 207)
        {
            AddSpawnRate(ITEM_TYPE.GEM_WIND, pData.variable);
        }
        else if (pData.type == 208)
        {
            AddSpawnRate(ITEM_TYPE.GEM_LIFE, pData.variable);
        }
        else if (pData.type == 209)
        {
            AddSpawnRate(ITEM_TYPE.GEM_WARMTH, pData.variable);
        }
        else if (pData.type == 210)
        {
            AddSpawnRate(ITEM_TYPE.GEM_SOLAR, pData.variable);
        }
        else if (pData.type == 211)
        {
            AddSpawnRate(ITEM_TYPE.GEM_WATER, pData.variable);
        }
        else if (pData.type == 212)
        {
            AddSpawnRate(ITEM_TYPE.GEM_EARTH, pData.variable);
        }
    }

    /// <summary>
    /// Gives nProb to the chosen gem and takes nProb / 5 from each of the other five. With 500, the
    /// gem gains 500 and each other loses 100, so the total stays the same; with 502 the others
    /// still lose 100 each, so the total rises by 2.
    /// </summary>
    void AddSpawnRate(ITEM_TYPE itemType, int nProb)
    {
        _addedSpawnGem.Add(itemType);
        for (int i = 0; i < 6; i++)
        {
            if (ItemDef.Get(i) == itemType)
            {
                _spawnGemProbs[i] += nProb;
            }
            else
            {
                _spawnGemProbs[i] -= nProb / 5;
            }
        }
    }

    /// <summary>
    /// Reverses AddSidelineAbility for the stat types, but types 215 and 216 are not undone. An
    /// affinity that falls to 0 or below is removed, so GetChargeScore stops applying it.
    /// </summary>
    void RemoveSidelineAbility(PowerUpData pData)
    {
        Debug.LogFormat("RemoveSidelineAbility : {0}", pData.Title);
        if (pData == null)
        {
            return;
        }

        if (pData.type == 200)
        {
            if (_affinitys.ContainsKey(1))
            {
                _affinitys[1] -= pData.variable;
                if (_affinitys[1] <= 0)
                {
                    _affinitys.Remove(1);
                }
            }
        }
        else if (pData.type == 201)
        {
            if (_affinitys.ContainsKey(2))
            {
                _affinitys[2] -= pData.variable;
                if (_affinitys[2] <= 0)
                {
                    _affinitys.Remove(2);
                }
            }
        }
        else if (pData.type == 202)
        {
            if (_affinitys.ContainsKey(3))
            {
                _affinitys[3] -= pData.variable;
                if (_affinitys[3] <= 0)
                {
                    _affinitys.Remove(3);
                }
            }
        }
        else if (pData.type == 203)
        {
            if (_affinitys.ContainsKey(4))
            {
                _affinitys[4] -= pData.variable;
                if (_affinitys[4] <= 0)
                {
                    _affinitys.Remove(4);
                }
            }
        }
        else if (pData.type == 204)
        {
            if (_affinitys.ContainsKey(5))
            {
                _affinitys[5] -= pData.variable;
                if (_affinitys[5] <= 0)
                {
                    _affinitys.Remove(5);
                }
            }
        }
        else if (pData.type == 205)
        {
            if (_affinitys.ContainsKey(6))
            {
                _affinitys[6] -= pData.variable;
                if (_affinitys[6] <= 0)
                {
                    _affinitys.Remove(6);
                }
            }
        }
        else if (pData.type == 206)
        {
            _spawnLineBreaker -= pData.variable;
        }
        else if (pData.type == 213)
        {
            _rewardBonus -= pData.variable;
        }
        else if (pData.type == 214)
        {
            _spawnBombBreaker -= pData.variable;
        }
        else if (pData.type == 207)
        {
            RemoveSpawnRate(ITEM_TYPE.GEM_WIND, pData.variable);
        }
        else if (pData.type == 208)
        {
            RemoveSpawnRate(ITEM_TYPE.GEM_LIFE, pData.variable);
        }
        else if (pData.type == 209)
        {
            RemoveSpawnRate(ITEM_TYPE.GEM_WARMTH, pData.variable);
        }
        else if (pData.type == 210)
        {
            RemoveSpawnRate(ITEM_TYPE.GEM_SOLAR, pData.variable);
        }
        else if (pData.type == 211)
        {
            RemoveSpawnRate(ITEM_TYPE.GEM_WATER, pData.variable);
        }
        else if (pData.type == 212)
        {
            RemoveSpawnRate(ITEM_TYPE.GEM_EARTH, pData.variable);
        }
    }

    /// <summary>
    /// List.Remove drops only the first matching entry, so a type added more than once stays
    /// logged.
    /// </summary>
    void RemoveSpawnRate(ITEM_TYPE itemType, int nProb)
    {
        _addedSpawnGem.Remove(itemType);
        for (int i = 0; i < 6; i++)
        {
            if (ItemDef.Get(i) == itemType)
            {
                _spawnGemProbs[i] -= nProb;
            }
            else
            {
                _spawnGemProbs[i] += nProb / 5;
            }
        }
    }

    /// <summary>
    /// Passes completion to the current item, if there is one.
    /// </summary>
    void OnPowerUpCompleted()
    {
        if (PowerUpItem.Current != null)
        {
            PowerUpItem.Current.CompletePowerUp();
        }
    }

    /// <summary>
    /// The slot number indexes prompts directly, so it must be within that array.
    /// </summary>
    void OnPowerUpStarted(int slot)
    {
        prompts[slot].Run();
        AudioManager.Instance.PowerUpAbilityActivatedAudio();
        FadeAllPowerupSlots();
    }

    /// <summary>
    /// Dims every shown slot and hides its active marker while an ability runs.
    /// </summary>
    public void FadeAllPowerupSlots()
    {
        for (int i = 0; i < powerUpItems.Length; i++)
        {
            if (!powerUpItems[i].gameObject.activeInHierarchy)
            {
                continue;
            }

            powerUpItems[i].SetFade(0.7f);
            powerUpItems[i].goActive.SetActive(false);
        }
    }

    /// <summary>
    /// Restores full fade and shows the active marker again only on fully charged slots.
    /// </summary>
    public void UnFadeAllPowerupSlots()
    {
        for (int i = 0; i < powerUpItems.Length; i++)
        {
            if (!powerUpItems[i].gameObject.activeInHierarchy)
            {
                continue;
            }

            powerUpItems[i].SetFade(1f);
            if (powerUpItems[i].IsFullCharged == true)
            {
                powerUpItems[i].goActive.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The bonus is truncated to int. With score 200 and affinity 1500: 200 * 1500 / 10000 = 30, so
    /// 230 is returned. Colors with no entry return score unchanged.
    /// </summary>
    public int GetChargeScore(int itemColor, int score)
    {
        if (_affinitys.ContainsKey(itemColor))
        {
            score += (int)(score * _affinitys[itemColor] / 10000f);
            SceneSingleton<UIController>.Instance.AddDebug(string.Format("[Passive] Affinity {0} Add Rate {1}, Charge {2}", Configure.ItemColorToData(itemColor), _affinitys[itemColor], score));
        }

        return score;
    }

    /// <summary>
    /// Picks the first gem index whose running total is greater than the draw, and falls back to
    /// GEM_WIND if none is. The log shows the weight as a percent, so 2000 reads as 20.
    /// </summary>
    public ITEM_TYPE GetRandomGem()
    {
        int nRand = PlayStage.RandomRange(0, 10000);
        ITEM_TYPE itemType = ITEM_TYPE.GEM_WIND;
        int prob = 0;
        for (int i = 0; i < 6; i++)
        {
            if (_spawnGemProbSums[i] > nRand)
            {
                itemType = ItemDef.Get(i);
                prob = _spawnGemProbs[i];
                break;
            }
        }
        if (_addedSpawnGem.Contains(itemType))
        {
            SceneSingleton<UIController>.Instance.AddDebug(string.Format("[Passive] Spawn {0}, Rate {1:.##}", itemType , prob / 100f));
        }
        return itemType;
    }

    /// <summary>
    /// One draw serves both checks. With a line chance of 1000, a draw of 300 gives a column gem
    /// and 700 gives a row gem. The bomb check runs after that, so when both chances cover the
    /// draw, the line gem is passed to GetBombGem.
    /// </summary>
    public ITEM_TYPE GetRandomItem()
    {
        ITEM_TYPE itemType = GetRandomGem();

        int nRand = PlayStage.RandomRange(0, 10000);
        if (nRand < _spawnLineBreaker)
        {
            SceneSingleton<UIController>.Instance.AddDebug(string.Format("[Passive] Line Drop, Rate {0:.##}", _spawnLineBreaker / 100f));
            if (nRand < _spawnLineBreaker / 2)
            {
                itemType = ItemDef.GetColGem(itemType);
            }
            else
            {
                itemType = ItemDef.GetRowGem(itemType);
            }
        }

        if (nRand < _spawnBombBreaker)
        {
            SceneSingleton<UIController>.Instance.AddDebug(string.Format("[Passive] Bomb Drop, Rate {0:.##}", _spawnBombBreaker / 100f));
            itemType = ItemDef.GetBombGem(itemType);
        }

        return itemType;
    }

    /// <summary>
    /// Only available slots whose color matches are returned; the list may be empty.
    /// </summary>
    public List<PowerUpItem> GetItemColorTarget(int color)
    {
        List<PowerUpItem> list = new List<PowerUpItem>();
        foreach (PowerUpItem item in powerUpItems)
        {
            if (item.IsAvailable && item.itemColor == color)
            {
                list.Add(item);
            }
        }

        return list;
    }

    /// <summary>
    /// Returns the first slot when the color is 3, and an empty list for any other color, whatever
    /// the slot's state.
    /// </summary>
    public List<PowerUpItem> FTUEGetItemColorTarget(int color)
    {
        List<PowerUpItem> list = new List<PowerUpItem>();

        PowerUpItem target = powerUpItems[0];

        if (color == 3)
        {
            list.Add(target);
        }

        return list;
    }
}
