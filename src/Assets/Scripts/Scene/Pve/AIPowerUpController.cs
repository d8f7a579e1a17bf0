/*
 * Sets up the AI opponent's three creature power-up slots and turns their passive abilities into
 * match modifiers: color affinity bonuses for charge scores, weighted gem spawn chances, and line
 * or bomb breaker drop chances. Init must run first, because it resets the six gem weights,
 * applies each slot's passive, removes stage-banned gems and only then builds the running totals
 * that GetRandomGem reads. GetRandomItem layers the breaker chances on top of a gem roll. All
 * rates are in units of 1/10000, so 100 means one percent.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIPowerUpController : SceneSingleton<AIPowerUpController>
{
    public GameObject goSlot;
    public AIPowerUpItem[] powerUpItems;

    /// <summary>
    /// Every non-null passive that AddSidelineAbility receives is kept here, whatever its type.
    /// </summary>
    private List<PowerUpData> _passivePowerUps         = new List<PowerUpData>();
    /// <summary>
    /// Affinity bonus per item color, in 1/10000 units, summed over every slot that grants affinity
    /// for that color.
    /// </summary>
    private Dictionary<int, int> _affinitys            = new Dictionary<int, int>();

    /// <summary>
    /// Spawn weight for each of the six gem indices used by ItemDef.Get, in 1/10000 units.
    /// </summary>
    private List<int> _spawnGemProbs                   = new List<int>();
    /// <summary>
    /// Running totals of _spawnGemProbs. They are rebuilt only by CalculateSpawnGems, so
    /// GetRandomGem reads the totals from the last such call.
    /// </summary>
    private List<int> _spawnGemProbSums                = new List<int>();
    /// <summary>
    /// Line breaker drop chance in 1/10000 units; GetRandomItem splits it between column and row
    /// gems.
    /// </summary>
    private int _spawnLineBreaker                      = 0;
    private int _spawnBombBreaker                      = 0;
    /// <summary>
    /// Gems whose weight was changed by a passive or a stage removal; it only decides whether
    /// GetRandomGem writes a debug line. The same gem can appear more than once.
    /// </summary>
    private List<ITEM_TYPE> _addedSpawnGem             = new List<ITEM_TYPE>();

    /// <summary>
    /// Expects at least three entries in powerUpItems. Slots past creatures.Count are hidden and
    /// get no passive. Passives are applied before CalculateSpawnGems so that their weight changes
    /// are part of the running totals.
    /// </summary>
    public void Init(List<UserCreature> creatures)
    {
        InitSpawnGems();        

        for (int i = 0; i < 3; i++)
        {
            if (i >= creatures.Count)
            {
                powerUpItems[i].gameObject.SetActive(false);
            }
            else
            {
                var cData                               = creatures[i].cData;
                if (cData != null)
                {
                    powerUpItems[i].SetCreature(cData);
                }
                // Runs even when cData is null, using whatever passiveData the item already holds.
                AddSidelineAbility(i, powerUpItems[i].passiveData);
            }
            _initialPoses[i]                            = powerUpItems[i].transform.position;
        }

        CalculateSpawnGems();
    }

    /// <summary>
    /// Checks every entry in powerUpItems, including slots that Init hid.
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
    public void Show()
    {
        goSlot.SetActive(true);
    }

    private void InitSpawnGems()
    {
        // Both lists are cleared first so that a second Init starts from equal weights instead of
        // adding six more entries.
        _spawnGemProbs.Clear();
        _spawnGemProbSums.Clear();
        for (int i = 0; i < 6; i++)
        {
            // 1667 times six is 10002, which roughly fills the 0 to 10000 roll range.
            _spawnGemProbs.Add(1667);
            _spawnGemProbSums.Add(0);
        }
    }
    private void CalculateSpawnGems()
    {
        // A gem banned by the stage loses its whole current weight. AddSpawnRate then gives a
        // fifth of that weight to each of the other five; for 1667 that is 333 each.
        if(PlayManager.IsPvE && PvEData.Current.removeGems.Count>0)
        {
            for(int i=0; i < PvEData.Current.removeGems.Count;i++)
            {
                ITEM_TYPE item = PvEData.Current.removeGems[i];
                int nProb=_spawnGemProbs[ItemDef.GetIndex(item)];
                AddSpawnRate(item,-nProb);
            }  
        }
        // The totals are filled from index 1 onward, each adding its weight to the previous total.
        // Index 0 keeps the 0 that InitSpawnGems stored. With the default weights this gives 0,
        // 1667, 3334, 5001, 6668 and 8335.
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
    /// Dispatches on the passive's numeric type. Types 200–205 add color affinity, 207–212 raise
    /// one gem's spawn weight, 206 and 214 add line and bomb breaker chance, and 215 charges the
    /// next slot. Type 216 is recorded in _passivePowerUps but changes nothing here.
    /// </summary>
    private void AddSidelineAbility(int nSlot, PowerUpData pData)
    {
     
        if (pData != null)
        {
            _passivePowerUps.Add(pData);
            //돌 출현률에 영향주는 효과는 선행되어야 하기 때문에 직접 적용
            if (pData.type == 200) //AFFINITY WIND
            {
                if (_affinitys.ContainsKey((int)ITEM_COLOR.WIND))
                    _affinitys[(int)ITEM_COLOR.WIND] += pData.variable;
                else
                    _affinitys.Add((int)ITEM_COLOR.WIND, pData.variable);
            }
            else if (pData.type == 201) //AFFINITY WARMTH
            {
                if (_affinitys.ContainsKey((int)ITEM_COLOR.WARMTH))
                    _affinitys[(int)ITEM_COLOR.WARMTH] += pData.variable;
                else
                    _affinitys.Add((int)ITEM_COLOR.WARMTH, pData.variable);
            }
            else if (pData.type == 202) //AFFINITY SOLAR
            {
                if (_affinitys.ContainsKey((int)ITEM_COLOR.SOLAR))
                    _affinitys[(int)ITEM_COLOR.SOLAR] += pData.variable;
                else
                    _affinitys.Add((int)ITEM_COLOR.SOLAR, pData.variable);
            }
            else if (pData.type == 203) //AFFINITY WATER
            {
                if (_affinitys.ContainsKey((int)ITEM_COLOR.WATER))
                    _affinitys[(int)ITEM_COLOR.WATER] += pData.variable;
                else
                    _affinitys.Add((int)ITEM_COLOR.WATER, pData.variable);
            }
            else if (pData.type == 204) //AFFINITY LIFE
            {
                if (_affinitys.ContainsKey((int)ITEM_COLOR.LIFE))
                    _affinitys[(int)ITEM_COLOR.LIFE] += pData.variable;
                else
                    _affinitys.Add((int)ITEM_COLOR.LIFE, pData.variable);
            }
            else if (pData.type == 205) //AFFINITY EARTH
            {
                if (_affinitys.ContainsKey((int)ITEM_COLOR.EARTH))
                    _affinitys[(int)ITEM_COLOR.EARTH] += pData.variable;
                else
                    _affinitys.Add((int)ITEM_COLOR.EARTH, pData.variable);
            }
            else if (pData.type == 207) //GEM DROP WIND
            {
                AddSpawnRate(ITEM_TYPE.GEM_WIND, pData.variable);
            }
            else if (pData.type == 208) //GEM DROP LIFE
            {
                AddSpawnRate(ITEM_TYPE.GEM_LIFE, pData.variable);
            }
            else if (pData.type == 209) //GEM DROP WARMTH
            {
                AddSpawnRate(ITEM_TYPE.GEM_WARMTH, pData.variable);
            }
            else if (pData.type == 210) //GEM DROP SOLAR
            {
                AddSpawnRate(ITEM_TYPE.GEM_SOLAR, pData.variable);
            }
            else if (pData.type == 211) //GEM DROP WATER
            {
                AddSpawnRate(ITEM_TYPE.GEM_WATER, pData.variable);
            }
            else if (pData.type == 212) //GEM DROP EARTH
            {
                AddSpawnRate(ITEM_TYPE.GEM_EARTH, pData.variable);
            }
            else if (pData.type == 206) //GEM DROP BREAKER
            {
                _spawnLineBreaker += pData.variable;
            }
            else if (pData.type == 214) //GEM DROP BREAKER
            {
                _spawnBombBreaker += pData.variable;
            }
            else if (pData.type == 215) //BUFF POWERGAUGE
            {
                // Only the slot to the right gets the amount; the last slot's 215 passive has no
                // target.
                if (nSlot + 1 < powerUpItems.Length)
                    powerUpItems[nSlot + 1].AddScoreByAmount(pData.variable);
            }
            else if (pData.type == 216) //STAR LV
            {
            }
        }
    }
    /// <summary>
    /// Moves weight toward one gem and spreads the cost over the others using integer division. For
    /// nProb 500, the target goes from 1667 to 2167 and the other five go from 1667 to 1567,
    /// keeping the total at 10002. If nProb is not a multiple of 5, the total drifts; for 502 it
    /// grows by 2.
    /// </summary>
    private void AddSpawnRate(ITEM_TYPE itemType,int nProb)
    {
        _addedSpawnGem.Add(itemType);
        for (int i = 0; i < 6; i++)
        {
            if (ItemDef.Get(i) == itemType)
            {
                _spawnGemProbs[i] += nProb;
                continue;
            }
            _spawnGemProbs[i] -= nProb / 5;
        }
    }

    /// <summary>
    /// Undoes what AddSidelineAbility applied for the same type, but it does not take the passive
    /// out of _passivePowerUps. An affinity entry is deleted once it drops to zero or below, so
    /// GetChargeScore then adds no bonus for that color.
    /// </summary>
    private void RemovePassivePowerup(PowerUpData pData)
    {
        if (pData != null)
        {
            Debug.LogFormat("RemovePassivePowerup : {0}", pData.Title);
        }
        //돌 출현률에 영향주는 효과는 선행되어야 하기 때문에 직접 적용
        if (pData != null)
        {
            if (pData.type == 200) //AFFINITY WIND
            {
                if (_affinitys.ContainsKey((int)ITEM_COLOR.WIND))
                {
                    _affinitys[(int)ITEM_COLOR.WIND] -= pData.variable;
                    if(_affinitys[(int)ITEM_COLOR.WIND] <= 0)
                        _affinitys.Remove((int)ITEM_COLOR.WIND);
                }
            }
            else if (pData.type == 201) //AFFINITY WARMTH
            {
                if (_affinitys.ContainsKey((int)ITEM_COLOR.WARMTH))
                {
                    _affinitys[(int)ITEM_COLOR.WARMTH] -= pData.variable;
                    if (_affinitys[(int)ITEM_COLOR.WARMTH] <= 0)
                        _affinitys.Remove((int)ITEM_COLOR.WARMTH);
                }
            }
            else if (pData.type == 202) //AFFINITY SOLAR
            {
                if (_affinitys.ContainsKey((int)ITEM_COLOR.SOLAR))
                {
                    _affinitys[(int)ITEM_COLOR.SOLAR] -= pData.variable;
                    if (_affinitys[(int)ITEM_COLOR.SOLAR] <= 0)
                        _affinitys.Remove((int)ITEM_COLOR.SOLAR);
                }
            }
            else if (pData.type == 203) //AFFINITY WATER
            {
                if (_affinitys.ContainsKey((int)ITEM_COLOR.WATER))
                {
                    _affinitys[(int)ITEM_COLOR.WATER] -= pData.variable;
                    if (_affinitys[(int)ITEM_COLOR.WATER] <= 0)
                        _affinitys.Remove((int)ITEM_COLOR.WATER);
                }
            }
            else if (pData.type == 204) //AFFINITY LIFE
            {
                if (_affinitys.ContainsKey((int)ITEM_COLOR.LIFE))
                {
                    _affinitys[(int)ITEM_COLOR.LIFE] -= pData.variable;
                    if (_affinitys[(int)ITEM_COLOR.LIFE] <= 0)
                        _affinitys.Remove((int)ITEM_COLOR.LIFE);
                }
            }
            else if (pData.type == 205) //AFFINITY EARTH
            {
                if (_affinitys.ContainsKey((int)ITEM_COLOR.EARTH))
                {
                    _affinitys[(int)ITEM_COLOR.EARTH] -= pData.variable;
                    if (_affinitys[(int)ITEM_COLOR.EARTH] <= 0)
                        _affinitys.Remove((int)ITEM_COLOR.EARTH);
                }
            }
            else if (pData.type == 207) //GEM DROP WIND
            {
                RemoveSpawnRate(ITEM_TYPE.GEM_WIND, pData.variable);
            }
            else if (pData.type == 208) //GEM DROP LIFE
            {
                RemoveSpawnRate(ITEM_TYPE.GEM_LIFE, pData.variable);
            }
            else if (pData.type == 209) //GEM DROP WARMTH
            {
                RemoveSpawnRate(ITEM_TYPE.GEM_WARMTH, pData.variable);
            }
            else if (pData.type == 210) //GEM DROP SOLAR
            {
                RemoveSpawnRate(ITEM_TYPE.GEM_SOLAR, pData.variable);
            }
            else if (pData.type == 211) //GEM DROP WATER
            {
                RemoveSpawnRate(ITEM_TYPE.GEM_WATER, pData.variable);
            }
            else if (pData.type == 212) //GEM DROP EARTH
            {
                RemoveSpawnRate(ITEM_TYPE.GEM_EARTH, pData.variable);
            }
            else if (pData.type == 206) //GEM DROP BREAKER
            {
                _spawnLineBreaker -= pData.variable;
            }
            else if (pData.type == 214) //GEM DROP BREAKER
            {
                _spawnBombBreaker -= pData.variable;
            }


        }
    }
    /// <summary>
    /// Mirrors AddSpawnRate with the signs reversed and removes one recorded occurrence of the gem.
    /// Because it uses the same nProb / 5, a matching add and remove cancel out exactly.
    /// </summary>
    private void RemoveSpawnRate(ITEM_TYPE itemType, int nProb)
    {
        _addedSpawnGem.Remove(itemType);
        for (int i = 0; i < 6; i++)
        {
            if (ItemDef.Get(i) == itemType)
            {
                _spawnGemProbs[i] -= nProb;
                continue;
            }
            _spawnGemProbs[i] += nProb / 5;
        }
    }

    /// <summary>
    /// Uses at most one item per call: the first slot in array order whose item the AI may use and
    /// whose type is an ability. It returns false if none qualifies.
    /// </summary>
    public bool UseAIPowerup()
    {
        foreach(AIPowerUpItem aiItem in powerUpItems)
        {
            if(aiItem.CanAIUse == true&&aiItem.useItem!=null&&ItemDef.IsAbility(aiItem.useItem.type))
            {
                aiItem.useItem.OnClicked();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds the color's affinity as a fraction of the score, truncated toward zero. For example,
    /// score 200 with affinity 1500 gives 200 * 1500 / 10000 = 30, so the result is 230. Colors
    /// without an entry return the score unchanged.
    /// </summary>
    public int GetChargeScore(int itemColor, int score)
    {
        int completeScore = score;
        if (_affinitys.ContainsKey(itemColor))
        {
            completeScore += (int)(completeScore * _affinitys[itemColor] / 10000f);

            UIController.Instance.AddDebug(string.Format("[Passive] Affinity {0} Add Rate {1}, Charge {2}",
                                                        Configure.ItemColorToData(itemColor),
                                                        _affinitys[itemColor],
                                                        completeScore));
        }
        return completeScore;
    }
    public ITEM_TYPE GetRandomGem()
    {
        // Takes the first index whose running total is above the roll. With the default totals, a
        // roll of 2000 selects index 2. If no total is above the roll, the GEM_WIND default is
        // returned.
        int prob = OpponentStage.RandomRange(0, 10000);
        ITEM_TYPE targetItem = ITEM_TYPE.GEM_WIND;
        int targetProb = 0;
        for (int i = 0; i < 6; i++)
        {
            if (_spawnGemProbSums[i] > prob)
            {
                targetItem = ItemDef.Get(i);
                targetProb = _spawnGemProbs[i];
                break;
            }
        }
        if (_addedSpawnGem.Contains(targetItem))
            UIController.Instance.AddDebug(string.Format("[Passive] Spawn {0}, Rate {1:.##}", 
                                                            targetItem, 
                                                            targetProb / 100f));
        return targetItem;
    }
    /// <summary>
    /// One roll drives both breaker checks. For a line chance of 1000, a roll below 500 gives a
    /// column gem, a roll from 500 to 999 gives a row gem, and anything higher leaves the plain
    /// gem.
    /// </summary>
    public ITEM_TYPE GetRandomItem()
    {
        ITEM_TYPE result = GetRandomGem();

        // 라인 드랍
        int rateLineBreaker = OpponentStage.RandomRange(0, 10000);
        if (rateLineBreaker < _spawnLineBreaker)
        {
            UIController.Instance.AddDebug(string.Format("[Passive] Line Drop, Rate {0:.##}", _spawnLineBreaker / 100f));
            if (rateLineBreaker < _spawnLineBreaker / 2)
                result = ItemDef.GetColGem(result);
            else
                result = ItemDef.GetRowGem(result);
        }

        // 발광 드랍
        if (rateLineBreaker < _spawnBombBreaker)
        {
            UIController.Instance.AddDebug(string.Format("[Passive] Bomb Drop, Rate {0:.##}", _spawnBombBreaker / 100f));
            result = ItemDef.GetBombGem(result);
        }
        return result;
    }

    /// <summary>
    /// Returns every slot of the given color, in array order, including slots that Init hid. The
    /// list is empty if no slot matches.
    /// </summary>
    public List<AIPowerUpItem> GetItemColorTarget(int color)
    {
        List<AIPowerUpItem> result = new List<AIPowerUpItem>();
        foreach (AIPowerUpItem item in powerUpItems)
        {
            if (item.itemColor == color)
            {
                result.Add(item);
            }
        }
        return result;
    }

    /// <summary>
    /// Holds the world positions of the three slot items, recorded in Init before any movement.
    /// </summary>
    Vector3[] _initialPoses = new Vector3[3];
}
