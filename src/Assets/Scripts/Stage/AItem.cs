/*
 * Represents one piece on the opponent board, which can be a gem, a power gem, an ability or an
 * obstacle, and drives its swap, destroy and drop animations. The flags destroying, dropping and
 * changing, together with swapTrx, block new swaps while the item is busy, and they keep the
 * board's shared destroyingItems and droppingItems counters balanced. Swap tweens two items and
 * then calls OnCompleteSwap, which predicts matches. That either tweens both items back and rolls
 * the transaction back, or commits it and starts power-gem combos or a match pass. DestroyItem
 * fades and scales the item: OnStartDestroy fires its explosion halfway through, and
 * OnCompleteDestroy fills the node with the next type or empties it, then returns the item to the
 * pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityPooler;

public class AItem : MonoBehaviour
{
    public static int ITEM_NO = 0;

    [Header("Parent")]
    public OpponentStage board;
    /// <summary>
    /// Grid cell that holds this item. The Top/Right/Bottom/Left properties and every sweep read
    /// it, so it must be set through SetNode before use.
    /// </summary>
    public ANode node;

    [Header("Variables")]
    public int itemNo;
    /// <summary>
    /// Derived from type by ItemDef.GetColor in SetGeneral. It picks which colour a rainbow clears
    /// and which colour is scored when a normal gem is destroyed.
    /// </summary>
    public int color;
    public ITEM_TYPE type;
    /// <summary>
    /// Type that OnCompleteDestroy generates in the same node. NONE means the node is left empty.
    /// </summary>
    public ITEM_TYPE next;
    /// <summary>
    /// Type saved when a freeze or cage obstacle replaces type. DestroyFreeze and DestroyCage
    /// restore it once the obstacle is used up.
    /// </summary>
    public ITEM_TYPE prev;
    /// <summary>
    /// Combo effect set when two power gems are swapped. In OnStartDestroy it takes priority over
    /// the type-based explosion, and ReleaseItem resets it to NORMAL.
    /// </summary>
    public BREAKER_EFFECT effect;
    /// <summary>
    /// Index into AIPowerUpController.powerUpItems, read by SetAbility, UseAbility and OnClicked.
    /// </summary>
    public int ability;
    /// <summary>
    /// Every sound this item plays is gated on this flag.
    /// </summary>
    public bool playOppSound = false;

    public bool destroying = false;
    public bool dropping = false;
    public bool changing = false;
    /// <summary>
    /// When set, OnStartDestroy leaves the node's hp and obstacle alone and plays only the plain
    /// gem explosion, whatever the type.
    /// </summary>
    public bool destroyingItemOnly = false;
    [Header("Check")]
    public bool nextSound = true;

    [Header("Swap")]
    public SwapTransaction swapTrx = null;

    [Header("Drop")]
    public List<Vector3> dropPath;
    public float lastDropTime = 0;

    [Header("[ Flying Object ]")]
    public GameObject flyingObj;

    [Header("[ Render ]")]
    public GameObject goSubIcon;

    [Header("[ Obstacle ]")]
    public Obstacle obstacle = null;

    SpriteRenderer _renderer;
    SpriteRenderer _subRenderer;
    SpriteRenderer _obstacleRenderer;
    /// <summary>
    /// Id of the DOTween path tween, kept so that a new path drop kills the previous one first.
    /// </summary>
    object _tweenMovePath = null;
    /// <summary>
    /// LeanTween ids for the forward and backward swap moves, reset to 0 once finished or cancelled
    /// so CancelSwap can tell which pair is running.
    /// </summary>
    int _tweenSwapPos1 = 0;
    int _tweenSwapPos2 = 0;
    int _tweenSwapPosBack1 = 0;
    int _tweenSwapPosBack2 = 0;
    /// <summary>
    /// Set only by SetZapGem; it stays null for every other item.
    /// </summary>
    ACounter _counter;

    /// <summary>
    /// Caches the renderers. _subRenderer stays null when goSubIcon is unassigned, so SetAbility
    /// and UseAbility need items that have a sub icon.
    /// </summary>
    void Awake()
    {
        _renderer = GetComponent<SpriteRenderer>();
        if (goSubIcon != null)
        {
            _subRenderer = goSubIcon.GetComponent<SpriteRenderer>();
        }
    }

    public bool IsSwapping
    {
        get { return swapTrx != null; }
    }

    /// <summary>
    /// Each neighbour property returns null when there is no node on that side or the node is
    /// empty.
    /// </summary>
    public AItem Top
    {
        get { return (node.Top != null) ? node.Top.item : null; }
    }

    public AItem Right
    {
        get { return (node.Right != null) ? node.Right.item : null; }
    }

    public AItem Bottom
    {
        get { return (node.Bottom != null) ? node.Bottom.item : null; }
    }

    public AItem Left
    {
        get { return (node.Left != null) ? node.Left.item : null; }
    }

    public SpriteRenderer SprRenderer
    {
        get { return _renderer; }
    }

    public SpriteRenderer ObstacleRenderer
    {
        get { return _obstacleRenderer; }
    }

    /// <summary>
    /// An item can be swapped only if its type allows it and it is not destroying, dropping,
    /// changing or already in a swap.
    /// </summary>
    public bool Swappable()
    {
        if (ItemDef.Swappable(type) == false)
            return false;

        if (destroying == true)
            return false;

        if (dropping == true)
            return false;

        if (changing == true)
            return false;

        if (IsSwapping == true)
            return false;

        return true;
    }

    // obstacle이 있으면 일반 젬이 아님
    public bool IsNormalGem()
    {
        if (obstacle != null)
            return false;

        return ItemDef.IsNormal(type);
    }

    public bool IsZappedGem()
    {
        return ItemDef.IsZapped(type);
    }

    public bool IsObstacleFreeze()
    {
        return ItemDef.IsObstacleFreeze(type);
    }

    public bool IsObstacleBoulder()
    {
        if (type == ITEM_TYPE.OBSTACLE_BOULDER)
            return true;

        return false;
    }

    public bool IsObstacleBlightInsect()
    {
        return obstacle != null && obstacle.type == ITEM_TYPE.OBSTACLE_BLIGHT_INSECT;
    }

    /// <summary>
    /// The dominant axis of the swipe picks the gem. (1,0,0) gives a row gem and (0,-1,0) gives a
    /// column gem. When both components are equal the result is a column gem.
    /// </summary>
    public void SetNextColRowPowerGem(Vector3 direction)
    {
        print("direction: " + direction);

        if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
            next = ItemDef.GetRowGem(color);
        else
            next = ItemDef.GetColGem(color);
    }

    public void SetNode(ANode targetNode)
    {
        node = targetNode;
        transform.SetParent(targetNode.transform);
    }

    /// <summary>
    /// Changing to a plain type also removes any attached obstacle except a blight insect. For a
    /// rainbow the renderer's enabled state is left as it was.
    /// </summary>
    public void SetGeneral(ITEM_TYPE t)
    {
        type = t;
        color = ItemDef.GetColor(t);
        _renderer.sprite = Configure.ItemSprite(t);

        if (t != ITEM_TYPE.GEM_RAINBOW)
        {
            _renderer.enabled = true;
        }

        if (obstacle != null && obstacle.type != ITEM_TYPE.OBSTACLE_BLIGHT_INSECT)
        {
            obstacle.Release();
            obstacle = null;
        }
    }

    /// <summary>
    /// Links the power-up entry to this item through useItem, then shows its icon over its
    /// background. Unlike SetGeneral, it releases any obstacle, blight insect included.
    /// </summary>
    public void SetAbility(ITEM_TYPE t, int nPowerIndex)
    {
        type = t;
        ability = nPowerIndex;
        AIPowerUpItem aAI = SceneSingleton<AIPowerUpController>.Instance.powerUpItems[ability];

        aAI.useItem = this;
        
        _subRenderer.sprite = Configure.AbilitySprite(aAI.activeData);
        _subRenderer.enabled = true;
        _renderer.sprite = Configure.AbilityBgSprite(aAI.activeData);
               
        if (obstacle != null)
        {
            obstacle.Release();
            obstacle = null;
        }
    }

    /// <summary>
    /// Redraws the ability sprites and lifts the item above its neighbours. It then scales the item
    /// to 1.5 over 0.5 s and runs the callback only after that tween completes.
    /// </summary>
    public void UseAbility(OnAbilityUsed callback)
    {
        AIPowerUpItem aAI = SceneSingleton<AIPowerUpController>.Instance.powerUpItems[ability];

        _subRenderer.sprite = Configure.AbilitySprite(aAI.activeData);
        _subRenderer.enabled = true;
        _renderer.enabled = true;
        _renderer.sprite = Configure.AbilityBgSprite(aAI.activeData);

        SetSortingOrder(1);
        transform.DOScale(1.5f, 0.5f).OnComplete(() =>
        {
            if(callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>
    /// There are four groups. Freeze and cage save the old type in prev before replacing it, while
    /// poison and void replace the type without saving it. Boulder, seed, wildweed, mushroom and
    /// stump also replace the type. Cloud, guard, storm and fire attach to the node and leave the
    /// item's type unchanged. Blight insect and time consumer attach to the item without changing
    /// its type. Any other type does nothing.
    /// </summary>
    public void SetObstacle(ITEM_TYPE t)
    {
        if (ItemDef.IsObstacleFreeze(t) || t == ITEM_TYPE.OBSTACLE_POISON || t == ITEM_TYPE.OBSTACLE_VOID || ItemDef.IsObstacleCage(t))
        {
            if (ItemDef.IsObstacleFreeze(t) || ItemDef.IsObstacleCage(t))
                prev = type;

            type = t;

            GameObject objObstacle = GameObjectPool.Get(Resources.Load<GameObject>(Configure.ObstacleAI()));
            objObstacle.transform.SetParent(this.transform);
            objObstacle.transform.localPosition = Vector3.zero;
            obstacle = objObstacle.GetComponent<Obstacle>();
            obstacle.SetAiType(t, null, this);
        }
        else if (t == ITEM_TYPE.OBSTACLE_BOULDER || t == ITEM_TYPE.OBSTACLE_SEED || t == ITEM_TYPE.OBSTACLE_WILDWEED || ItemDef.IsObstacleMushroom(t) || ItemDef.IsObstacleStump(t))
        {
            type = t;

            GameObject objObstacle = GameObjectPool.Get(Resources.Load<GameObject>(Configure.ObstacleAI()));
            objObstacle.transform.SetParent(this.transform);
            objObstacle.transform.localPosition = Vector3.zero;
            obstacle = objObstacle.GetComponent<Obstacle>();
            obstacle.SetAiType(t, null, this);
        }
        else if (t == ITEM_TYPE.OBSTACLE_CLOUD || t == ITEM_TYPE.OBSTACLE_GUARD || t == ITEM_TYPE.OBSTACLE_STORM || t == ITEM_TYPE.OBSTACLE_FIRE)
        {
            GameObject objObstacle = GameObjectPool.Get(Resources.Load<GameObject>(Configure.ObstacleAI()));
            // Parented to the node at the item's local position, so this obstacle belongs to the
            // cell rather than to this item.
            objObstacle.transform.SetParent(this.node.transform);
            objObstacle.transform.localPosition = this.transform.localPosition;
            node.obstacle = objObstacle.GetComponent<Obstacle>();
            node.obstacle.SetAiType(t, node, null);
        }
        else if (t == ITEM_TYPE.OBSTACLE_BLIGHT_INSECT || t == ITEM_TYPE.OBSTACLE_TIME_CONSUMER)
        {
            GameObject objObstacle = GameObjectPool.Get(Resources.Load<GameObject>(Configure.ObstacleAI()));
            objObstacle.transform.SetParent(this.transform);
            objObstacle.transform.localPosition = Vector3.zero;
            obstacle = objObstacle.GetComponent<Obstacle>();
            obstacle.SetAiType(t, null, this);
        }
    }

    // 시간 소비 젬 생성
    public void SetZapGem(ITEM_TYPE t)
    {
        // The counter child starts at Configure.timerGemCount and the item is registered with the
        // stage's zap list. ReleaseCounter and PlayUserSwap undo both steps.
        SetGeneral(t);

        GameObject objCounter = Util.AddChild(this.gameObject, Resources.Load<GameObject>(Configure.CounterAI()));
        _counter = objCounter.GetComponent<ACounter>();
        _counter.SetInfo(this.itemNo, Configure.Instance.timerGemCount, this.type);

        SceneSingleton<OpponentStage>.Instance.AddZap(this);
    }

    /// <summary>
    /// Clickable abilities play UseAbility first and change type only in its completion callback.
    /// Other clickable items are destroyed at once, followed by a match pass.
    /// </summary>
    public void OnClicked()
    {
        if (ItemDef.IsClickable(type))
        {
            if (ItemDef.IsAbility(type))
            {
                UseAbility(() =>
                {
                    AIPowerUpItem aAI = SceneSingleton<AIPowerUpController>.Instance.powerUpItems[ability];
                    aAI.UsePowerUp();

                    // The power-up's activeData.type selects the single-breaker gem type this item
                    // becomes. For the first case, an r of 0 picks column and any other value
                    // picks row.
                    if (aAI.activeData.type == 114)
                    {
                        int r = OpponentStage.RandomRange(0, 2);
                        if (r == 0)
                            this.type = ITEM_TYPE.GEM_SINGLE_COL;
                        else
                            this.type = ITEM_TYPE.GEM_SINGLE_ROW;
                    }
                    else if (aAI.activeData.type == 136)
                        this.type = ITEM_TYPE.GEM_SINGLE_COL;
                    else if (aAI.activeData.type == 137)
                        this.type = ITEM_TYPE.GEM_SINGLE_ROW;
                    else if (aAI.activeData.type == 100)
                        this.type = ITEM_TYPE.GEM_SINGLE_BOMB;
                    else if (aAI.activeData.type == 141)
                        this.type = ITEM_TYPE.GEM_SINGLE_CROSS;
                    else if (aAI.activeData.type == 142)
                        this.type = ITEM_TYPE.GEM_SINGLE_BIGBOMB;
                });
            }
            else
            {
                DestroyItem();
                FindMatches();
            }
        }
    }

    /// <summary>
    /// CENTER is treated as a tap. A swap toward a neighbour node that holds no item does nothing.
    /// </summary>
    public void Swap(SWAP_DIRECTION dir)
    {
        if (dir == SWAP_DIRECTION.CENTER)
        {
            OnClicked();
            return;
        }
        
        ANode target = null;
        if (dir == SWAP_DIRECTION.LEFT)
            target = node.Left;
        else if (dir == SWAP_DIRECTION.RIGHT)
            target = node.Right;
        else if (dir == SWAP_DIRECTION.BOTTOM)
            target = node.Bottom;
        else if (dir == SWAP_DIRECTION.TOP)
            target = node.Top;

        if (target.item == null)
            return;

        
        // The tweens below read swapTrx right after this call, so Add must leave it set on this
        // item. The other item's tween carries no callbacks, which means this item's
        // OnCompleteSwap settles the whole swap.
        SwapTransaction.Add(node, target, node.item, target.item);
        _tweenSwapPos1 = LeanTween.move(this.gameObject, swapTrx.oppNodeTo.itemPosition, Configure.Instance.swapTime)
            .setOnStart(OnStartSwap)
            .setOnComplete(OnCompleteSwap).id;
        _tweenSwapPos2 = LeanTween.move(swapTrx.oppItemTo.gameObject, swapTrx.oppNodeFrom.itemPosition, Configure.Instance.swapTime).id;
        transform.DOScale(Vector3.one, Configure.Instance.swapTime);

    }

    /// <summary>
    /// Stops whichever pair of tweens is running, forward or back, before rolling back. Otherwise a
    /// callback could fire on a transaction that has already been undone.
    /// </summary>
    public void CancelSwap()
    {
        if (LeanTween.isTweening(_tweenSwapPos1) || LeanTween.isTweening(_tweenSwapPos2))
        {
            LeanTween.cancel(_tweenSwapPos1);
            LeanTween.cancel(_tweenSwapPos2);
            _tweenSwapPos1 = 0;
            _tweenSwapPos2 = 0;         
        }
        if (LeanTween.isTweening(_tweenSwapPosBack1) || LeanTween.isTweening(_tweenSwapPosBack2))
        {
            LeanTween.cancel(_tweenSwapPosBack1);
            LeanTween.cancel(_tweenSwapPosBack2);
            _tweenSwapPosBack1 = 0;
            _tweenSwapPosBack2 = 0;        
        }

        SwapTransaction.Rollback(swapTrx);
    }

    public void OnStartSwap()
    {
        SetSortingOrder(1);
        if (playOppSound)
        {
            AudioManager.Instance.SwapAudio();
        }
        // Sets the board's dropTime to 1 at every swap start.
        board.dropTime = 1;
    }

    public void OnCompleteSwap()
    {
        // The transaction may already have been rolled back or reset before the forward tween
        // finished.
        if (swapTrx == null)
            return;

        SetSortingOrder(0);
        _tweenSwapPos1 = 0;
        _tweenSwapPos2 = 0;

        // Count1 is the match the other item would make in this item's old node, and Count2 is the
        // match this item would make in the other item's node.
        int tmpDestroyCount1 = swapTrx.oppNodeFrom.PredictMatches(swapTrx.oppItemTo, FIND_DIRECTION.NONE, 3);
        int tmpDestroyCount2 = swapTrx.oppNodeTo.PredictMatches(swapTrx.oppItemFrom, FIND_DIRECTION.NONE, 3);
        bool isPowerGemSwap = false;
        AItem a = swapTrx.oppItemTo;

        // A rainbow counts as a power swap only when its partner is RainbowSwappable. Otherwise
        // two power gems are needed.
        if (ItemDef.IsRainBow(this))
        {
            if (ItemDef.RainbowSwappable(a) == false)
                isPowerGemSwap = false;
            else
                isPowerGemSwap = true;
        }
        else if (ItemDef.IsRainBow(a))
        {
            if (ItemDef.RainbowSwappable(this) == false)
                isPowerGemSwap = false;
            else
                isPowerGemSwap = true;
        }
        else if (ItemDef.IsPowerGem(this) && ItemDef.IsPowerGem(a))
            isPowerGemSwap = true;

        
        // With no predicted match and no power pairing, both items tween back, and
        // OnCompleteSwapBack rolls the transaction back.
        if (tmpDestroyCount2 <= 0 && tmpDestroyCount1 <= 0 && isPowerGemSwap == false)
        {
            _tweenSwapPosBack1 = LeanTween.move(this.gameObject, swapTrx.oppNodeFrom.itemPosition, Configure.Instance.swapTime)
            .setOnStart(OnStartSwapBack)
            .setOnComplete(OnCompleteSwapBack).id;
            _tweenSwapPosBack2 = LeanTween.move(swapTrx.oppItemTo.gameObject, swapTrx.oppNodeTo.itemPosition, Configure.Instance.swapTime).id;
        }
        else
        {
            SwapTransaction.Commit(swapTrx);

            if (isPowerGemSwap == true)
            {
                // All four combo handlers run. Each one changes nothing unless the pair matches
                // the combination it handles.
                CrossSweepDestroy(this, a);
                BigBombDestroy(this, a);
                ExplosiveSweepDestroy(this, a);
                RainbowDestroy(this, a);
            }
            else
            {
                // Fours are checked before fives, and this item before the partner. For example, a
                // swipe of one cell to the right gives this.position minus a.position pointing
                // along +x. If Count2 is 4, this item's next becomes a row gem, even if Count1 is
                // 5.
                if (Configure.Instance.noSpecialGem == false)
                {
                    if (tmpDestroyCount2 == 4)
                        SetNextColRowPowerGem(this.transform.position - a.transform.position);
                    else if(tmpDestroyCount1 == 4)
                        a.SetNextColRowPowerGem(this.transform.position - a.transform.position);
                    else if (tmpDestroyCount2 >= 5)
                        next = ITEM_TYPE.GEM_RAINBOW;
                    else if(tmpDestroyCount1 >= 5)
                        a.next = ITEM_TYPE.GEM_RAINBOW;
                }
                FindMatches();
            }
        }
    }

    public void OnStartSwapBack()
    {
        SetSortingOrder(1);
        if (playOppSound)
        {
            AudioManager.Instance.SwapBackAudio();
        }
    }

    /// <summary>
    /// Rolls back once the return tween finishes, which clears the swap state so both items can be
    /// swapped again.
    /// </summary>
    public void OnCompleteSwapBack()
    {
        SetSortingOrder(0);
        _tweenSwapPosBack1 = 0;
        _tweenSwapPosBack2 = 0;
        SwapTransaction.Rollback(swapTrx);
    }

    /// <summary>
    /// Clearing swapTrx here is what makes Swappable true again and makes a late OnCompleteSwap
    /// return early.
    /// </summary>
    public void ResetSwap()
    {
        transform.DOScale(Vector3.one, Configure.Instance.swapTime);
        SetSortingOrder(0);
        swapTrx = null;
    }

    /// <summary>
    /// Removes the zap registration and destroys the counter object, so a pooled item does not keep
    /// counting down.
    /// </summary>
    public void ReleaseCounter()
    {
        if (_counter != null)
        {
            SceneSingleton<OpponentStage>.Instance.RemoveZap(this);
            Destroy(_counter.gameObject);
        }
    }

    /// <summary>
    /// Resets scale, rotation, tint, flags and types, and kills this transform's DOTween tweens
    /// before the object goes back to GameObjectPool. This way a reused item starts idle.
    /// </summary>
    public void ReleaseItem()
    {
        ResetSwap();
        ReleaseCounter();

        this.gameObject.SetActive(false);
        _renderer.color = UnityEngine.Color.white;
        transform.localScale = Vector3.one;
        transform.localRotation = Quaternion.identity;

        destroying = false;
        dropping = false;
        changing = false;
        destroyingItemOnly = false;

        swapTrx = null;
        type = ITEM_TYPE.NONE;
        next = ITEM_TYPE.NONE;
        prev = ITEM_TYPE.NONE;
        effect = BREAKER_EFFECT.NORMAL;

        DOTween.Kill(transform, false);

        GameObjectPool.Release(this.gameObject);
    }

    /// <summary>
    /// The sub icon is always drawn one layer above the background. Order 1 gives the main renderer
    /// 1 and the icon 2.
    /// </summary>
    public void SetSortingOrder(int order)
    {
        if (_renderer != null)
        {
            _renderer.sortingOrder = order;
            if (_subRenderer != null)
            {
                _subRenderer.sortingOrder = order + 1;
            }
        }
    }

    /// <summary>
    /// Candidates are the available gems that are not except and do not equal the type of the Top,
    /// Left or Right neighbour. If any candidates exist, one is chosen at random. Otherwise a
    /// random available gem is used and moved to the next index when it equals except. With
    /// [A,B,C], except B, Top A and Left C there are no candidates. Then idx 1 gives B, which
    /// becomes (1+1)%3 = 2, so the result is C.
    /// </summary>
    public void GenerateColor(ITEM_TYPE except)
    {
        List<ITEM_TYPE> possibleGems = new List<ITEM_TYPE>();
        for(int i = 0; i < PlayManager.AvailableGems.Count; i++)
        {
            ITEM_TYPE gem = PlayManager.AvailableGems[i];
            ANode item = null;
            bool isPossible = true;

            item = node.Top;

            if(item != null && item.item != null && item.item.type == gem)
            {
                isPossible = false;
            }

            item = node.Left;

            if(item != null && item.item != null && item.item.type == gem)
            {
                isPossible = false;
            }

            item = node.Right;

            if(item != null && item.item != null && item.item.type == gem)
            {
                isPossible = false;
            }

            if(isPossible && gem != except)
            {
                possibleGems.Add(gem);
            }
        }

        int idx = OpponentStage.RandomRange(0, PlayManager.AvailableGems.Count);
        ITEM_TYPE result = PlayManager.AvailableGems[idx];

        if(possibleGems.Count > 0)
        {
            result = possibleGems[OpponentStage.RandomRange(0, possibleGems.Count)];
        }

        if(result == except)
        {
            result = PlayManager.AvailableGems[(idx + 1) % PlayManager.AvailableGems.Count];
        }

        node.ChangeItem(result);
    }

    public void RestoreZappedGem()
    {
        if (_counter != null)
            _counter.PlayRestore();
    }

    /// <summary>
    /// Returns true only when a destroy actually started: the fade animation or the cage coroutine.
    /// An item that is not destroyable instead damages the node's hp and obstacle. A frozen item
    /// returns false, but destroying stays true until DestroyFreeze clears it.
    /// </summary>
    public bool DestroyItem()
    {
        if (ItemDef.Destroyable(this) == false)
        {
            node.HpExplode(true);
            node.ObstacleExplode();
            return false;
        }

        if (destroying == true)
            return false;

        destroying = true;
        // Every increment must be matched by the decrement in OnCompleteDestroy or in one of the
        // obstacle coroutines. Otherwise the board keeps seeing items in the middle of being
        // destroyed.
        board.destroyingItems++;

        if (ItemDef.IsObstacleCage(type))
        {
            StartCoroutine(DestroyCage());
        }
        else if (ItemDef.IsObstacleFreeze(type))
        {
            StartCoroutine(DestroyFreeze());
            return false;
        }
        else
        {
            if (ItemDef.IsObstacleMushroom(type) || ItemDef.IsObstacleStump(type))
            {
                // When DestroyCount returns true, the mushroom or stump stays on the board, so the
                // counter and flag set above are undone.
                if (obstacle.DestroyCount())
                {
                    board.destroyingItems--;
                    destroying = false;
                    return false;
                }
            }
            
            SpriteRenderer sr = this.GetComponent<SpriteRenderer>();
            // The fade reaches half alpha over half of destroyTime and then fires OnStartDestroy,
            // while the scale tween ends at the full destroyTime with OnCompleteDestroy. With a
            // destroyTime of 0.4, the effects start at 0.2 s and the item is released at 0.4 s.
            sr.DOFade(0.5f, Configure.Instance.destroyTime / 2f).OnComplete(OnStartDestroy);

            transform.DOScale(Vector3.one * Configure.Instance.swapGrowScale, Configure.Instance.destroyTime).SetEase(SceneSingleton<GemAnimCurves>.Instance.destroyCurve).OnComplete(OnCompleteDestroy);

        }

        return true;
    }

    /// <summary>
    /// Skips the Destroyable check and the obstacle branches. It unregisters the ability, plays the
    /// standard destroy animation and starts a match pass.
    /// </summary>
    public void DestroyAbility()
    {
        if (destroying == true)
            return;

        destroying = true;

        SceneSingleton<OpponentStage>.Instance.RemoveAbility(this);

        board.destroyingItems++;

        SpriteRenderer sr = this.GetComponent<SpriteRenderer>();
        sr.DOFade(0.5f, Configure.Instance.destroyTime / 2f).OnComplete(OnStartDestroy);

        this.transform.DOScale(Vector3.one * Configure.Instance.swapGrowScale, Configure.Instance.destroyTime).SetEase(SceneSingleton<GemAnimCurves>.Instance.destroyCurve).OnComplete(OnCompleteDestroy);

        FindMatches();
    }

    /// <summary>
    /// Obstacles and abilities ignore fire. Any other item is destroyed without hurting its node's
    /// hp or obstacle.
    /// </summary>
    public void DestroyOnFire()
    {
        if (ItemDef.IsObstacle(this.type))
            return;

        if (ItemDef.IsAbility(this.type))
            return;

        destroyingItemOnly = true;
        DestroyItem();
    }

    /// <summary>
    /// Same animation as DestroyItem, but it bypasses Destroyable and the obstacle branches and
    /// leaves the node untouched.
    /// </summary>
    public void DestroyOnBottom()
    {
        if (destroying == true)
            return;

        destroying = true;
        destroyingItemOnly = true;

        board.destroyingItems++;

        SpriteRenderer sr = this.GetComponent<SpriteRenderer>();
        sr.DOFade(0.5f, Configure.Instance.destroyTime / 2f).OnComplete(OnStartDestroy);

        this.transform.DOScale(Vector3.one * Configure.Instance.swapGrowScale, Configure.Instance.destroyTime).SetEase(SceneSingleton<GemAnimCurves>.Instance.destroyCurve).OnComplete(OnCompleteDestroy);

        FindMatches();
    }

    /// <summary>
    /// Fires at the midpoint of the destroy animation. A combo effect wins over the type. An effect
    /// of NONE, which is given to the partner in combos, matches no branch, so the partner vanishes
    /// without an explosion of its own.
    /// </summary>
    public void OnStartDestroy()
    {
        if (node != null && destroyingItemOnly == false) 
        {
            node.HpExplode(false);
            node.ObstacleExplode();
        }

        SceneSingleton<OpponentStage>.Instance.CollectChargePowerup(this);

        if (ItemDef.IsRainBow(this))
            SceneSingleton<OpponentStage>.Instance.RemoveRainBow(this);

        if (obstacle != null)
        {
            obstacle.Release();
            obstacle = null;
        }

        if (this.effect == BREAKER_EFFECT.EXPLOSIVE_SWEEP_COL)
            BigColumnBreakerExplosion();
        else if (this.effect == BREAKER_EFFECT.EXPLOSIVE_SWEEP_ROW)
            BigRowBreakerExplosion();
        else if (this.effect == BREAKER_EFFECT.CROSS_SWEEP)
            CrossBreakerExplosion();
        else if (this.effect == BREAKER_EFFECT.BIG_BOMB)
            BigBombExplosion();
        else if (this.effect == BREAKER_EFFECT.NORMAL)
        {
            // destroyingItemOnly forces the plain gem burst, so a power gem destroyed by fire or
            // at the bottom does not set off its own breaker.
            if (IsNormalGem() || IsZappedGem() || destroyingItemOnly == true)
                GemExplosion();
            else if (ItemDef.IsBombPowerGem(this))
                BombBreakerExplosion();
            else if (ItemDef.IsRainBow(this))
                RainbowExplosion();
            else if (ItemDef.IsColPowerGem(this))
                ColumnBreakerExplosion();
            else if (ItemDef.IsRowPowerGem(this))
                RowBreakerExplosion();
            else if (ItemDef.IsCrossPowerGem(this))
                CrossBreakerExplosion();
            else if (this.type == ITEM_TYPE.GEM_SINGLE_BIGBOMB)
                BigBombExplosion();
        }
    }

    /// <summary>
    /// Runs when the scale tween ends. Normal gems add to the colour score. The node then receives
    /// the next type, with a sound for the kind of power gem, or it is emptied.
    /// </summary>
    public void OnCompleteDestroy()
    {
        if (IsNormalGem())
            SceneSingleton<OpponentStage>.Instance.AddColorScore(this.color);

        if (this.next != ITEM_TYPE.NONE)
        {
            if (ItemDef.IsBombPower(this.next))
            {
                if (nextSound == true)
                {
                    if (playOppSound)
                    {
                        AudioManager.Instance.BombAudio();
                    }
                }
            }
            else if (ItemDef.IsRowPower(this.next) || ItemDef.IsColPower(this.next))
            {
                if (nextSound == true)
                {
                    if (playOppSound)
                    {
                        AudioManager.Instance.SweepAudio();
                    }
                }
            }
            else if (ItemDef.IsRainbow(this.next))
            {
                if (nextSound == true)
                {
                    if (playOppSound)
                    {
                        AudioManager.Instance.RainbowAudio();
                    }
                }
            }

            node.GenerateItem(this.next);
        }
        else
        {
            node.item = null;
        }

        if (destroying == true)
        {
            board.destroyingItems--;

            // ReleaseItem clears dropping, so a drop callback that fires later finds it false and
            // does not decrement droppingItems a second time.
            if (dropping == true)
                board.droppingItems--;

            ReleaseItem();
        }
    }

    /// <summary>
    /// Frees the destroy counter on the next end of frame. When DestroyCount reports the freeze
    /// used up, SetGeneral(prev) restores the gem and also releases the obstacle.
    /// </summary>
    IEnumerator DestroyFreeze()
    {
        yield return new WaitForEndOfFrame();

        if (destroying == true)
        {
            board.destroyingItems--;
            destroying = false;
        }

        if (obstacle.DestroyCount() == false)
        {
            SetGeneral(prev);
            prev = ITEM_TYPE.NONE;
        }
    }

    /// <summary>
    /// Waits the full destroyTime before doing the same as DestroyFreeze. It then runs a match
    /// pass, because the restored gem may complete a line.
    /// </summary>
    IEnumerator DestroyCage()
    {
        yield return new WaitForSeconds(Configure.Instance.destroyTime);

        if (destroying == true)
        {
            board.destroyingItems--;
            destroying = false;
        }

        if (obstacle.DestroyCount() == false)
        {
            SetGeneral(prev);
            prev = ITEM_TYPE.NONE;

            FindMatches();
        }
    }

    void FindMatches()
    {
        board.FindMatches(null);
    }

    /// <summary>
    /// A burst exists only for the six coloured gem types, and it is spawned only while the minimap
    /// is open.
    /// </summary>
    void GemExplosion()
    {
        GameObject goParticle = null;
        switch (type)
        {
            case ITEM_TYPE.GEM_WATER: goParticle = Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_gem_blue"); break;
            case ITEM_TYPE.GEM_LIFE: goParticle = Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_gem_green"); break;
            case ITEM_TYPE.GEM_EARTH: goParticle = Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_gem_orange"); break;
            case ITEM_TYPE.GEM_WIND: goParticle = Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_gem_purple"); break;
            case ITEM_TYPE.GEM_WARMTH: goParticle = Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_gem_red"); break;
            case ITEM_TYPE.GEM_SOLAR: goParticle = Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_gem_yellow"); break;
        }

        if (goParticle != null)
        {
            if (UIController.IsMinimapOpen == false)
                return;

            GameObject particle = GameObjectPool.Get(goParticle);
            particle.transform.position = this.transform.position;
        }
    }

    /// <summary>
    /// The 5x5 list destruction always runs. Only the particle depends on the minimap being open.
    /// The other breaker explosions follow the same order.
    /// </summary>
    void BigBombExplosion()
    {
        DoubleBombDestroy();

        if (UIController.IsMinimapOpen == false)
            return;

        GameObject particle = GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_breaker_bomb"));
        if (particle != null)
        {
            particle.transform.position = this.transform.position;
        }
    }

    void BombBreakerExplosion()
    {
        BombDestroy();

        if (UIController.IsMinimapOpen == false)
            return;

        GameObject particle = GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_breaker_bomb"));
        if (particle != null)
        {
            particle.transform.position = this.transform.position;
        }
    }

    public void RainbowExplosion()
    {
        if (UIController.IsMinimapOpen == false)
            return;

        GameObject particle = GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_breaker_rainbow"));
        if (particle != null)
        {
            particle.transform.position = this.transform.position;
        }
    }

    void ColumnBreakerExplosion()
    {
        ColSweepDestroy();
    }

    /// <summary>
    /// At the board edges the sweep is limited to two columns. j=0 clears columns 0 and 1,
    /// j=MAX_COL-1 clears the last two, and any other j clears j-1, j and j+1.
    /// </summary>
    void BigColumnBreakerExplosion()
    {
        if (node.j == 0)
        {
            ColSweepDestroy(node.j);
            ColSweepDestroy(node.j + 1);
        }
        else if (node.j == Node.MAX_COL - 1)
        {
            ColSweepDestroy(node.j - 1);
            ColSweepDestroy(node.j);
        }
        else
        {
            ColSweepDestroy(node.j - 1);
            ColSweepDestroy(node.j);
            ColSweepDestroy(node.j + 1);
        }
    }

    void CrossBreakerExplosion()
    {
        ColSweepDestroy();
        RowSweepDestroy();
    }

    void RowBreakerExplosion()
    {
        RowSweepDestroy();
    }

    /// <summary>
    /// Same edge limits as the big column sweep, applied to rows with Node.MAX_ROW.
    /// </summary>
    void BigRowBreakerExplosion()
    {
        if (node.i == 0)
        {
            RowSweepDestroy(node.i);
            RowSweepDestroy(node.i + 1);
        }
        else if (node.i == Node.MAX_ROW - 1)
        {
            RowSweepDestroy(node.i - 1);
            RowSweepDestroy(node.i);
        }
        else
        {
            RowSweepDestroy(node.i - 1);
            RowSweepDestroy(node.i);
            RowSweepDestroy(node.i + 1);
        }
    }

    /// <summary>
    /// Boulders in the area are skipped. Each rainbow caught in the area also clears every gem of a
    /// random colour before it is destroyed.
    /// </summary>
    void DoubleBombDestroy()
    {
        List<AItem> items = SceneSingleton<OpponentStage>.Instance.ItemAround25(node);

        int nCount = 0;
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] != null && items[i].IsObstacleBoulder() == false)
            {
                if (ItemDef.IsRainBow(items[i]))
                {
                    board.DestroyRainbow(ItemDef.GetColor(SceneSingleton<AIPowerUpController>.Instance.GetRandomGem()));
                }

                items[i].DestroyItem();
                nCount++;
            }
        }

        FindMatches();
    }

    /// <summary>
    /// Like DoubleBombDestroy on the 3x3 neighbourhood, but each rainbow and each power gem caught
    /// also adds to the stage ComboCount.
    /// </summary>
    void BombDestroy()
    {
        List<AItem> items = node.ItemAround9;
        int nCount = 0;
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] != null && items[i].IsObstacleBoulder() == false)
            {
                if (ItemDef.IsRainBow(items[i]))
                {
                    SceneSingleton<OpponentStage>.Instance.ComboCount += 1;
                    board.DestroyRainbow(ItemDef.GetColor(SceneSingleton<AIPowerUpController>.Instance.GetRandomGem()));
                }

                if (ItemDef.IsPowerGem(items[i]))
                    SceneSingleton<OpponentStage>.Instance.ComboCount += 1;

                items[i].DestroyItem();

                nCount++;
            }
        }

        FindMatches();
    }

    /// <summary>
    /// A col of -1 means this item's own column. ColumnItems receives the item's row and the chosen
    /// column, and each item found is destroyed, with rainbows and power gems adding combo.
    /// </summary>
    void ColSweepDestroy(int col = -1)
    {
        List<AItem> items = new List<AItem>();
        if (col == -1)
            items = board.ColumnItems(node.i, node.j);
        else
            items = board.ColumnItems(node.i, col);

        int nCount = 0;
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] != null)
            {
                if (ItemDef.IsRainBow(items[i]))
                {
                    SceneSingleton<OpponentStage>.Instance.ComboCount += 1;
                    board.DestroyRainbow(ItemDef.GetColor(SceneSingleton<AIPowerUpController>.Instance.GetRandomGem()));
                }

                if (ItemDef.IsPowerGem(items[i]))
                    SceneSingleton<OpponentStage>.Instance.ComboCount += 1;

                items[i].DestroyItem();
                nCount++;
            }
            else if (items[i].node.hp != null)
            {
                items[i].node.HpExplode(true);
            }
        }

        if (UIController.IsMinimapOpen == true)
        {
            GameObject goPt = GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_sweep_center"));
            GameObject stripeUp = GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_sweep"));
            GameObject stripeDown = GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_sweep"));

            if (goPt != null)
            {
                goPt.transform.position = this.transform.position;
            }
            if (stripeUp != null && stripeDown != null)
            {
                stripeUp.transform.position = this.transform.position;
                stripeDown.transform.position = this.transform.position;

                // The two stripe particles travel from this item to the y of the first and last
                // entries in the list, then return to the pool.
                stripeUp.transform.DOMoveY(items[0].transform.position.y, 0.5f).OnComplete(
                    () =>
                    {
                        GameObjectPool.Release(stripeUp);
                    }        
                );
                stripeDown.transform.DOMoveY(items[items.Count - 1].transform.position.y, 0.5f).OnComplete(
                    () =>
                    {
                        GameObjectPool.Release(stripeDown);
                    }
                );
            }
        }
        
        FindMatches();
    }

    /// <summary>
    /// A row of -1 means this item's own row. The chosen row is passed along with this item's
    /// column.
    /// </summary>
    public void RowSweepDestroy(int row = -1)
    {
        List<AItem> items = new List<AItem>();
        if (row == -1)
            items = board.RowItems(node.i, node.j);
        else
            items = board.RowItems(row, node.j);

        int nCount = 0;
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] != null)
            {
                if (ItemDef.IsRainBow(items[i]))
                {
                    SceneSingleton<OpponentStage>.Instance.ComboCount += 1;
                    board.DestroyRainbow(ItemDef.GetColor(SceneSingleton<AIPowerUpController>.Instance.GetRandomGem()));
                }

                if (ItemDef.IsPowerGem(items[i]))
                    SceneSingleton<OpponentStage>.Instance.ComboCount += 1;

                items[i].DestroyItem();
                nCount++;
            }
            else if (items[i].node.hp != null)
            {
                items[i].node.HpExplode(true);
            }
        }

        if (UIController.IsMinimapOpen == true)
        {
            GameObject goPt = GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_sweep_center"));
            GameObject stripeLeft = GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_sweep"));
            GameObject stripeRight = GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_sweep"));

            if (goPt != null)
            {
                goPt.transform.position = this.transform.position;
            }
            if (stripeLeft != null && stripeRight != null)
            {
                stripeLeft.transform.position = this.transform.position;
                stripeRight.transform.position = this.transform.position;

                stripeLeft.transform.DOMoveX(items[0].transform.position.x, 0.5f).OnComplete(
                    () =>
                    {
                        GameObjectPool.Release(stripeLeft);
                    }
                );
                stripeRight.transform.DOMoveX(items[items.Count - 1].transform.position.x, 0.5f).OnComplete(
                    () =>
                    {
                        GameObjectPool.Release(stripeRight);
                    }
                );
            }
        }

        FindMatches();
    }
    
    /// <summary>
    /// Both items must be destroyable. A rainbow paired with a normal gem, a power gem, fire, void
    /// or a blight insect clears the partner's colour. Two rainbows clear the board through
    /// DestroyDoubleRainbow and then destroy both.
    /// </summary>
    public void RainbowDestroy(AItem thisItem, AItem otherItem)
    {
        if (ItemDef.Destroyable(thisItem) == false || ItemDef.Destroyable(otherItem) == false)
            return;

        if (ItemDef.IsRainBow(thisItem))
        {
            if (otherItem.IsNormalGem() || ItemDef.IsPowerGem(otherItem) || otherItem.type == ITEM_TYPE.OBSTACLE_FIRE || otherItem.type == ITEM_TYPE.OBSTACLE_VOID || otherItem.IsObstacleBlightInsect())
                SceneSingleton<OpponentStage>.Instance.DestroyRainbow(thisItem, otherItem.color);
            else if (ItemDef.IsRainBow(otherItem))
            {
                board.DestroyDoubleRainbow();
                thisItem.DestroyItem();
                otherItem.DestroyItem();
            }
        }
        else if (ItemDef.IsRainBow(otherItem))
        {
            if (thisItem.IsNormalGem() || ItemDef.IsPowerGem(thisItem) || thisItem.type == ITEM_TYPE.OBSTACLE_FIRE || thisItem.type == ITEM_TYPE.OBSTACLE_VOID || thisItem.IsObstacleBlightInsect())
                SceneSingleton<OpponentStage>.Instance.DestroyRainbow(otherItem, thisItem.color);
            else if (ItemDef.IsRainBow(thisItem))
            {
                board.DestroyDoubleRainbow();
                thisItem.DestroyItem();
                otherItem.DestroyItem();
            }
        }
    }

    /// <summary>
    /// Two line gems merge into one cross sweep on this item, because the partner gets NONE. A line
    /// gem with a rainbow first clears the line gem's colour and then performs the cross sweep.
    /// </summary>
    void CrossSweepDestroy(AItem thisItem, AItem otherItem)
    {
        if (thisItem == null || otherItem == null)
            return;

        if ((ItemDef.IsRowPowerGem(thisItem) || ItemDef.IsColPowerGem(thisItem)) && 
            (ItemDef.IsRowPowerGem(otherItem) || ItemDef.IsColPowerGem(otherItem)))
        {
            thisItem.effect = BREAKER_EFFECT.CROSS_SWEEP;
            otherItem.effect = BREAKER_EFFECT.NONE;
            thisItem.DestroyItem();
            otherItem.DestroyItem();
            return;
        }

        if ((ItemDef.IsRowPowerGem(thisItem) || ItemDef.IsColPowerGem(thisItem)) && ItemDef.IsRainBow(otherItem))
        {
            thisItem.effect = BREAKER_EFFECT.CROSS_SWEEP;
            otherItem.effect = BREAKER_EFFECT.NONE;
            board.DestroyRainbow(thisItem.color);
            thisItem.DestroyItem();
            otherItem.DestroyItem();
            return;
        }

        if (ItemDef.IsRainBow(thisItem) && (ItemDef.IsRowPowerGem(otherItem) || ItemDef.IsColPowerGem(otherItem)))
        {
            thisItem.effect = BREAKER_EFFECT.CROSS_SWEEP;
            otherItem.effect = BREAKER_EFFECT.NONE;
            board.DestroyRainbow(otherItem.color);
            thisItem.DestroyItem();
            otherItem.DestroyItem();
        }
    }

    /// <summary>
    /// Bomb pairs follow the same pattern: the first item takes BIG_BOMB and the partner gets NONE.
    /// With a rainbow, the bomb's colour is cleared first.
    /// </summary>
    void BigBombDestroy(AItem thisItem, AItem otherItem)
    {
        if (thisItem == null || otherItem == null)
            return;

        if (ItemDef.IsBombPowerGem(thisItem) && ItemDef.IsBombPowerGem(otherItem))
        {
            thisItem.effect = BREAKER_EFFECT.BIG_BOMB;
            otherItem.effect = BREAKER_EFFECT.NONE;
            thisItem.DestroyItem();
            otherItem.DestroyItem();
        }
        else if (ItemDef.IsBombPowerGem(thisItem) && ItemDef.IsRainBow(otherItem))
        {
            thisItem.effect = BREAKER_EFFECT.BIG_BOMB;
            otherItem.effect = BREAKER_EFFECT.NONE;
            board.DestroyRainbow(thisItem.color);
            thisItem.DestroyItem();
            otherItem.DestroyItem();
        }
        else if (ItemDef.IsRainBow(thisItem) && ItemDef.IsBombPowerGem(otherItem))
        {
            thisItem.effect = BREAKER_EFFECT.BIG_BOMB;
            otherItem.effect = BREAKER_EFFECT.NONE;
            board.DestroyRainbow(otherItem.color);
            thisItem.DestroyItem();
            otherItem.DestroyItem();
        }
    }

    /// <summary>
    /// The line gem gets the explosive sweep matching its own orientation. The bomb's type becomes
    /// a random gem, so no bomb blast runs, and the line gem grows through ChangeToBig before it is
    /// destroyed.
    /// </summary>
    void ExplosiveSweepDestroy(AItem thisItem, AItem otherItem)
    {
        if (thisItem == null || otherItem == null)
            return;

        if ((ItemDef.IsRowPowerGem(thisItem) || ItemDef.IsColPowerGem(thisItem)) && ItemDef.IsBombPowerGem(otherItem))
        {
            if (ItemDef.IsRowPowerGem(thisItem))
                thisItem.effect = BREAKER_EFFECT.EXPLOSIVE_SWEEP_ROW;
            else if (ItemDef.IsColPowerGem(thisItem))
                thisItem.effect = BREAKER_EFFECT.EXPLOSIVE_SWEEP_COL;
            otherItem.type = SceneSingleton<AIPowerUpController>.Instance.GetRandomGem();
            thisItem.ChangeToBig();
            return;
        }

        if ((ItemDef.IsRowPowerGem(otherItem) || ItemDef.IsColPowerGem(otherItem)) && ItemDef.IsBombPowerGem(thisItem))
        {
            if (ItemDef.IsRowPowerGem(otherItem))
                otherItem.effect = BREAKER_EFFECT.EXPLOSIVE_SWEEP_ROW;
            else if (ItemDef.IsColPowerGem(otherItem))
                otherItem.effect = BREAKER_EFFECT.EXPLOSIVE_SWEEP_COL;
            thisItem.type = SceneSingleton<AIPowerUpController>.Instance.GetRandomGem();
            otherItem.ChangeToBig();
        }
    }

    /// <summary>
    /// A rainbow hit by a single breaker clears a random colour before it is destroyed.
    /// </summary>
    public void SingleBreakerDestroy()
    {
        if (ItemDef.IsRainBow(this))
        {
            SceneSingleton<OpponentStage>.Instance.DestroyRainbow(ItemDef.GetColor(SceneSingleton<AIPowerUpController>.Instance.GetRandomGem()));
        }

        DestroyItem();
        FindMatches();
    }

    /// <summary>
    /// The changing flag blocks repeat calls and swaps while the item scales to 2.5 over
    /// changingTime. Destruction and a match pass follow when the scale finishes.
    /// </summary>
    void ChangeToBig()
    {
        if (changing == true)
            return;

        changing = true;

        SetSortingOrder(1);


        this.transform.DOScale(Vector3.one * 2.5f, Configure.Instance.changingTime).OnComplete(
            () => {
                DestroyItem();
                FindMatches();
            }
        );
    }

    public void Drop()
    {
        if (dropping == true)
            return;

        dropping = true;

        // f is computed from the path length before points are added. The loop then prepends
        // points one NodeSize apart until the path starts at the item's height. With NodeSize 1,
        // an item at y=5 and a first point at y=3 gets points at 4 and 5.
        if (dropPath.Count > 1)
        {
            board.droppingItems++;
            float y = this.transform.position.y - dropPath[0].y;
            float f = dropPath.Count / board.NodeSize();
            while (y > 0.1f)
            {
                y -= board.NodeSize();
                dropPath.Insert(0, dropPath[0] + new Vector3(0, board.NodeSize(),node.itemPosition.z));
            }

            if (f < 0)
            {
                this.transform.position = dropPath[dropPath.Count - 1];
                dropPath.Clear();
                board.droppingItems--;
                dropping = false;
            }
            else
            {
                DOTween.Kill(_tweenMovePath, false);
                _tweenMovePath = transform.DOPath(dropPath.ToArray(), (Configure.Instance.dropTime * f), PathType.Linear, PathMode.Full3D, 10).OnComplete(OnCompleteDrop).id;
            }
        }
        else
        {
            // With no path, the item moves straight to its node. If it is already within 0.1 on
            // both axes, only the flag is cleared.
            if (Mathf.Abs(this.transform.position.x - node.itemPosition.x) > 0.1f || Mathf.Abs(this.transform.position.y - node.itemPosition.y) > 0.1f)
            {
                board.droppingItems++;
                // The duration is dropTime multiplied by the vertical distance in cells. Drops of
                // 1.5 cells or less use dropCurve3, drops up to 3.5 cells use dropCurve2, and
                // longer drops use dropCurve. A two-cell drop therefore takes 2*dropTime on
                // dropCurve2.
                float dropFramCount = Mathf.Abs(this.transform.position.y - node.itemPosition.y) / board.NodeSize();
                if (dropFramCount < 0)
                {
                    this.dropPath.Clear();
                    board.droppingItems--;
                    dropping = false;
                }
                else
                {
                    AnimationCurve curve = SceneSingleton<GemAnimCurves>.Instance.dropCurve;
                    if (dropFramCount <= 1.5f)
                        curve = SceneSingleton<GemAnimCurves>.Instance.dropCurve3;
                    else if (dropFramCount <= 3.5f)
                        curve = SceneSingleton<GemAnimCurves>.Instance.dropCurve2;

                    LeanTween.move(this.gameObject, node.itemPosition, Configure.Instance.dropTime * dropFramCount).setEase(curve).setOnComplete(OnCompleteDrop);
                }
            }
            else
            {
                dropping = false;
            }
        }
    }

    public void OnCompleteDrop()
    {
        if (dropping == true)
        {
            if (playOppSound)
            {
                AudioManager.Instance.DropAudio();
            }

            // Snaps to the node if the tween ended more than about 0.3 units away (a squared
            // distance of 0.1), so later match checks see the item in place.
            if ((this.transform.position - node.itemPosition).sqrMagnitude > 0.1f)
            {
                this.transform.position = node.itemPosition;
                Debug.LogWarningFormat("OnCompleteDrop Pos Error item={0}", this.name);
            }

            dropPath.Clear();
            board.droppingItems--;
            dropping = false;
            lastDropTime = Time.timeSinceLevelLoad;
        }
    }

    /// <summary>
    /// Always false for items without a counter.
    /// </summary>
    public bool IsZeroItem(int nCount)
    {
        if (_counter != null && _counter.IsZero(nCount))
            return true;

        return false;
    }

    /// <summary>
    /// Counts the zap gem down by nCount. At zero, the node recolours the gem, the zap registration
    /// and counter are removed, and a match pass runs only when findMatch and bLastItem are both
    /// set, so a batch of zap gems triggers one pass.
    /// </summary>
    public void PlayUserSwap(bool findMatch, int nCount, bool bLastItem)
    {
        if (_counter == null)
            return;

        _counter.PlayReduceNumber(nCount,
        (bool zero) =>
        {
            if (zero == true)
            {
                node.ChangeNormalGemColor(color, 0, false);
                SceneSingleton<OpponentStage>.Instance.RemoveZap(this);
                Destroy(_counter.gameObject);
                if (findMatch == true)
                {
                    if (bLastItem == true)
                        FindMatches();
                }
            }            
        });
    }
}
