/*
 * Drives one gem or tile on the match-three board, from the moment it is given a type until it
 * returns to the object pool. Player input flows from OnMouseDown through OnMouseDrag and
 * SwapDirection into Swap, or from taps into DoClick. When the swap tween finishes, OnCompleteSwap
 * either sends both items back or commits the swap and starts matching or a power combination.
 * Destruction runs through DestroyItem, then OnStartDestroy for effects and area damage, then
 * OnCompleteDestroy, which spawns the queued next type and releases the object. Drop moves items
 * along paths, and all of these paths share the board's destroyingItems and droppingItems counters
 * and this item's destroying, dropping, changing and swapTrx state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Item : MonoBehaviour
{

    #region [ Properties ]

    /// <summary>
    /// Time since level load at which the last drop of this item finished, stamped by
    /// OnCompleteDrop.
    /// </summary>
    public float lastDropTime;

    /// <summary>
    /// Top
    /// </summary>
    public Item Top
    {
        // Neighbour lookups go through the owning node, so each of these four properties is null
        // when there is no adjacent node or that node holds no item.
        get { return node.Top != null ? node.Top.item : null; }
    }
    
    /// <summary>
    /// Right
    /// </summary>
    public Item Right
    {
        get { return node.Right != null ? node.Right.item : null; }
    }
    
    /// <summary>
    /// Bottom
    /// </summary>
    public Item Bottom
    {
        get { return node.Bottom != null ? node.Bottom.item : null; }
    }

    /// <summary>
    /// Left
    /// </summary>
    public Item Left
    {
        get { return node.Left != null ? node.Left.item : null; }
    }
    
    /// <summary>
    /// IsSwapping
    /// </summary>
    public bool IsSwapping
    {
        // An item counts as swapping for as long as a swap transaction is attached; ResetSwap and
        // ReleaseItem clear it.
        get { return swapTrx != null; }
    }
    
    /// <summary>
    /// SprRenderer
    /// </summary>
    public SpriteRenderer SprRenderer
    {
        get { return _renderer; }
    }
    
    /// <summary>
    /// ObstacleRenderer
    /// </summary>
    public SpriteRenderer ObstacleRenderer
    {
        get { return _obstacleRenderer; }
    }
    #endregion

    #region [ Framework Methods ]

    /// <summary>
    /// Awake
    /// </summary>
    private void Awake()
    {
        // The animator starts disabled and is switched on only when PlayDrop or PlayBounce fires a
        // trigger.
        _animator = GetComponent<Animator>();
        _renderer = GetComponent<SpriteRenderer>();
        if (goSubIcon != null)
        {
            _subRenderer = goSubIcon.GetComponent<SpriteRenderer>();
        }

        if (_animator != null)
        {
            _animator.enabled = false;
        }

        // Stores each particle system's base start size, index-aligned with fxParticles, so
        // ScaleParticles can always scale from the base value instead of compounding earlier
        // scaling.
        for (int i = 0; i < fxParticles.Length; i++)
        {
            particleSizes.Add(fxParticles[i].main.startSize.constant);
        }
    }
    #endregion
    
    [Header("Check")]
    public bool nextSound = true;

    #region [ Public Methods ]

    /// <summary>
    /// Swappable
    /// </summary>
    /// <returns></returns>
    public bool Swappable()
    {
        // The type must allow swapping, and the item must not be in the middle of being destroyed,
        // dropped, changed or swapped; both SwapDirection and the input handlers use this as their
        // gate.
        if (ItemDef.Swappable(type) == false)
        {
            return false;
        }

        if (destroying || dropping || changing || IsSwapping)
        {
            return false;
        }
        return true;
    }

    public bool IsNormalGem()
    {
        // A gem that carries any attached obstacle is not treated as normal, even when its type is
        // a plain colour.
        if (obstacle != null)
        {
            return false;
        }
        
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
        {
            return true;
        }
        
        return false;
    }

    public bool IsObstacleBlightInsect()
    {
        // Checks the attached obstacle's type rather than the item's own type, because SetObstacle
        // leaves the item type unchanged for this obstacle.
        if (obstacle != null && obstacle.type == ITEM_TYPE.OBSTACLE_BLIGHT_INSECT)
        {
            return true;
        }

        return false;
    }

    public void SetNextColRowPowerGem(Vector3 direction)
    {
        // Picks a row gem when the horizontal component dominates and a column gem otherwise, and
        // a tie goes to column. For example, direction (1.2, 0, 0) gives a row gem and (0, -1.2,
        // 0) gives a column gem.
        if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
        {
            next = ItemDef.GetRowGem(color);
        }
        else
        {
            next = ItemDef.GetColGem(color);
        }
    }
    /// <summary>
    /// SetNode
    /// </summary>
    /// <param name="targetNode"></param>
    public void SetNode(Node targetNode)
    {
        // Reparents the transform under the node so the item's local position is relative to its
        // cell.
        node = targetNode;
        transform.SetParent(targetNode.transform);
    }
    
    /// <summary>
    /// ReloadSprite
    /// </summary>
    public void ReloadSprite()
    {
        Configure.ToggleSprite(_renderer);
    }
    /// <summary>
    /// SetGeneral
    /// </summary>
    /// <param name="t"></param>
    public void SetGeneral(ITEM_TYPE t)
    {
        // Resets the item to a plain type: colour, sprite and tint are taken from the type.
        type = t;
        color = ItemDef.GetColor(t);
        _renderer.sprite = Configure.ItemSprite(t);
        _renderer.color = Color.white;

        // A rainbow gem keeps whatever renderer visibility it already has, so it is not forced
        // visible here.
        if (t != ITEM_TYPE.GEM_RAINBOW)
        {
            _renderer.enabled = true;
        }

        // Any attached obstacle is released, except a blight insect, which survives the type
        // change.
        if (obstacle != null)
        {
            if (obstacle.type != ITEM_TYPE.OBSTACLE_BLIGHT_INSECT) 
            {
                obstacle.Release();
                obstacle = null;
            }
        }
    }


    /// <summary>
    /// Color particles
    /// </summary>
    /// <param name="t"></param>
    public void SetParticleColor(ITEM_TYPE t)
    {
        // Also overwrites type and colour, and then tints every child particle system by the
        // colour index while keeping each system's existing alpha; indices outside the listed
        // cases get white.
        type = t;
        color = ItemDef.GetColor(t);

        for (int i = 0; i < fxParticles.Length; i++)
        {
            ParticleSystem[] ps = fxParticles[i].GetComponentsInChildren<ParticleSystem>();
            foreach (var p in ps)
            {
                var main = p.main;
                var minMax = main.startColor;
                Color32 c = (Color32)minMax.color;

                switch (color)
                {
                    case 1:
                        main.startColor = new ParticleSystem.MinMaxGradient(new Color32(220, 59, 255, c.a));
                        break;

                    case 2:
                        main.startColor = new ParticleSystem.MinMaxGradient(new Color32(112, 255, 81, c.a));
                        break;

                    case 3:
                        main.startColor = new ParticleSystem.MinMaxGradient(new Color32(255, 73, 73, c.a));
                        break;

                    case 4:
                        main.startColor = new ParticleSystem.MinMaxGradient(new Color32(255, 241, 90, c.a));
                        break;
                        
                    case 5:
                        main.startColor = new ParticleSystem.MinMaxGradient(new Color32(64, 192, 255, c.a));
                        break;

                    case 6:
                        main.startColor = new ParticleSystem.MinMaxGradient(new Color32(255, 191, 54, c.a));
                        break;

                    default:
                        main.startColor = new ParticleSystem.MinMaxGradient(new Color32(255, 255, 255, c.a));
                        break;
                }
            }
        }
    }

    /// <summary>
    /// SetAbility
    /// </summary>
    /// <param name="t"></param>
    /// <param name="powerIndex"></param>
    public void SetAbility(ITEM_TYPE t, int nPowerIndex)
    {
        type = t;
        // The ability index selects an entry in the power-up controller's list, and that entry
        // records this item as its user so the power-up can find the item later.
        ability = nPowerIndex;
        PowerUpItem abilityData = SceneSingleton<PowerUpController>.Instance.powerUpItems[ability];
        abilityData.useItem = this;
        _subRenderer.sprite = Configure.AbilitySprite(abilityData.activeData);
        _subRenderer.enabled = true;

        _renderer.sprite = Configure.AbilityBgSprite(abilityData.activeData);
        _renderer.color = Color.white;

        if (obstacle != null)
        {
            obstacle.Release();
            obstacle = null;
        }
    }

    /// <summary>
    /// UseAbility
    /// </summary>
    public void UseAbility(OnAbilityUsed callback)
    {
        // Blocks further swaps while the ability plays; in continuous-match mode the lock is
        // released again immediately below.
        SwapLock.Local = true;
        PowerUpItem abilityData = SceneSingleton<PowerUpController>.Instance.powerUpItems[ability];
        _subRenderer.sprite = Configure.AbilitySprite(abilityData.activeData);
        _subRenderer.enabled = true;

        _renderer.enabled = true;
        _renderer.sprite = Configure.AbilityBgSprite(abilityData.activeData);

        AbilityExplosion(abilityData.itemColor);
        // Kills any running swap-scale tween before starting the 1.3x growth over 0.5 seconds, so
        // the two scale tweens do not fight.
        DOTween.Kill(_tweenSwapScale);
        SetSortingOrder(3);

        _tweenSwapScale = transform.DOScale(1.3f, 0.5f).id;

        if (Configure.Instance.isContinuousMatch)
        {
            SwapLock.Local = false;
        }

        // The callback runs synchronously, right after the explosion effect and tween are started
        // and before the tween finishes.
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// SetObstacle
    /// </summary>
    /// <param name="t"></param>
    public void SetObstacle(ITEM_TYPE t)
    {
        _renderer.enabled = true;

        // ITEM_TYPE.OBSTACLE_FREEZE_X
        // ITEM_TYPE.OBSTACLE_POISON
        if (ItemDef.IsObstacleFreeze(t) || t == ITEM_TYPE.OBSTACLE_POISON || t == ITEM_TYPE.OBSTACLE_VOID || ItemDef.IsObstacleCage(t))
        {
            // Freeze and cage types store the current type in prev so DestroyFreeze and
            // DestroyCage can restore the gem once the obstacle is gone.
            if (ItemDef.IsObstacleFreeze(t) || ItemDef.IsObstacleCage(t))
            {
                prev = type;
            }
            
            type = t;

            // These obstacles are pooled children of the item at its origin, and the item's type
            // becomes the obstacle type while the gem sprite stays visible underneath.
            GameObject go = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>(Configure.Obstacle()));
            go.transform.SetParent(transform);
            go.transform.localPosition = Vector3.zero;
            obstacle = go.GetComponent<Obstacle>();

            obstacle.SetType(t, null, this);
        }

        // ITEM_TYPE.OBSTACLE_BOULDER
        // ITEM_TYPE.OBSTACLE_SEED
        // ITEM_TYPE.OBSTACLE_WILDWEED
        // ITEM_TYPE.OBSTACLE_MUSHROOM_X
        // ITEM_TYPE.OBSTACLE_STUMP_X
        else if (t == ITEM_TYPE.OBSTACLE_BOULDER || t == ITEM_TYPE.OBSTACLE_SEED || t == ITEM_TYPE.OBSTACLE_WILDWEED
            || ItemDef.IsObstacleMushroom(t) || ItemDef.IsObstacleStump(t))
        {
            // Solid obstacles replace the item entirely, so the gem renderer is hidden and only
            // the obstacle sprite shows.
            type = t;
            GameObject go = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>(Configure.Obstacle()));
            go.transform.SetParent(transform);
            go.transform.localPosition = Vector3.zero;
            obstacle = go.GetComponent<Obstacle>();

            obstacle.SetType(t, null, this);
            _renderer.enabled = false;
        }

        // ITEM_TYPE.OBSTACLE_CLOUD
        // ITEM_TYPE.OBSTACLE_GUARD
        // ITEM_TYPE.OBSTACLE_STORM
        // ITEM_TYPE.OBSTACLE_FIRE
        else if (t == ITEM_TYPE.OBSTACLE_CLOUD || t == ITEM_TYPE.OBSTACLE_GUARD || t == ITEM_TYPE.OBSTACLE_STORM || t == ITEM_TYPE.OBSTACLE_FIRE)
        {
            // These obstacles belong to the node, not the item: they are parented to the node at
            // the item's local position, and the item's type stays unchanged.
            GameObject go = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>(Configure.Obstacle()));
            go.transform.SetParent(node.transform);
            go.transform.localPosition = transform.localPosition;
            node.obstacle = go.GetComponent<Obstacle>();

            node.obstacle.SetType(t, node, null);
        }

        else if (t == ITEM_TYPE.OBSTACLE_BLIGHT_INSECT || t == ITEM_TYPE.OBSTACLE_TIME_CONSUMER)
        {
            // Attached to the item like a freeze, but the item keeps its own type, which is why
            // IsObstacleBlightInsect checks the obstacle instead.
            GameObject go = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>(Configure.Obstacle()));
            go.transform.SetParent(transform);
            go.transform.localPosition = Vector3.zero;
            obstacle = go.GetComponent<Obstacle>();

            obstacle.SetType(t, null, this);
        }
    }

    /// <summary>
    /// SetZapGem
    /// </summary>
    /// <param name="t"></param>
    public void SetZapGem(ITEM_TYPE t)
    {
        // SetGeneral runs first so colour is known before the counter and effect are built from
        // it.
        SetGeneral(t);
        GameObject obj = Util.AddChild(gameObject, Resources.Load<GameObject>(Configure.Counter()) as GameObject);
        _counter = obj.GetComponent<Counter>();
        // The counter starts at the configured timer count and is tied to this item's number and
        // type.
        _counter.SetInfo(itemNo, Configure.Instance.timerGemCount, type);

        // The zap effect is pooled separately and not parented to the item, so Update keeps moving
        // it to the item's position every frame while it is active.
        _fxZapGem = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/fx_gem_zapped"));
        _fxZapGem.transform.position = transform.position;
        var ps = _fxZapGem.GetComponent<ParticleSystem>();
        var main = ps.main;
        var minMax = main.startColor;
        // startColor is a struct copy, so the edited gradient must be written back to the main
        // module for the new colour to take effect.
        minMax.color = Configure.ItemToTimerColor(color);
        main.startColor = minMax;

        // Registers with the stage so PlayUserSwap can count the timer down later.
        SceneSingleton<PlayStage>.Instance.AddZap(this);
    }

    private void Update()
    {
        if (_fxZapGem != null && _fxZapGem.activeInHierarchy)
        {
            _fxZapGem.transform.position = transform.position;
        }
    }

    /// <summary>
    /// ShowHint
    /// </summary>
    public void ShowHint()
    {
        // The shake's tween id is kept so HideHint can kill it; when it finishes on its own, the
        // rotation eases back to zero.
        _tweenHint = transform
            .DOShakeRotation(1, Vector3.forward * 80f, 30, 90f, true)
            .SetEase(Ease.InOutBack)
            .OnComplete(() =>
            {
                transform.DORotate(Vector3.zero, 0.2f);
            }).id;
    }

    /// <summary>
    /// HideHint
    /// </summary>
    public void HideHint()
    {
        DOTween.Kill(_tweenHint);
        // The rotation is reset explicitly, because killing the shake leaves the item at whatever
        // angle it had reached.
        transform.DORotate(Vector3.zero, 0.2f);
    }
    #endregion

    #region [ Private Methods ]

    /// <summary>
    /// OnMouseDown
    /// </summary>
    private void OnMouseDown()
    {
        // Input is ignored while the global swap lock is active or this item cannot currently
        // swap.
        if (SwapLock.IsUserSwapable == false || Swappable() == false)
        {
            return;
        }

        // The press position is the origin for every drag delta until the next press.
        _mousePosition = Input.mousePosition;
        _deltaPosition = Vector3.zero;

        // Arms a single swap attempt for this press; SwapDirection clears it after its first
        // decision.
        swaponce = true;

        SetSortingOrder(1);
        ScaleParticles(Configure.Instance.swapGrowScale);
        // Ability items shrink to 0.7 on press while every other type grows to swapGrowScale, both
        // over swapTime.
        if (type == ITEM_TYPE.GEM_ABILITY1 || type == ITEM_TYPE.GEM_ABILITY2 || type == ITEM_TYPE.GEM_ABILITY3)
        {
            _tweenSwapScale = transform.DOScale(Vector3.one * 0.7f, Configure.Instance.swapTime).id;
        }
        else
        {
            _tweenSwapScale = transform.DOScale(Vector3.one * Configure.Instance.swapGrowScale, Configure.Instance.swapTime).id;
        }
    }

    /// <summary>
    /// OnMouseDrag
    /// </summary>
    private void OnMouseDrag()
    {
        // A drag after the one allowed attempt for this press, or during a lock, does nothing.
        if (SwapLock.IsUserSwapable == false || Swappable() == false || swaponce == false)
        {
            return;
        }

        // The delta is press position minus current position, so moving the pointer left or down
        // produces positive components.
        _deltaPosition = _mousePosition - Input.mousePosition;

        if (_swapDirection == Vector3.zero)
        {
            // RAW vector
            // how many degree to each direction (LEFT - TOP - RIGHT - BOTTOM)
            var angle = Vector3.Angle(Vector3.right, _deltaPosition.normalized);
            // Vector3.Angle returns 0 to 180 degrees regardless of sign, so these two bands reject
            // both upper and lower diagonals. For example, delta (1, 1) gives 45 degrees and is
            // ignored until the drag leans closer to an axis.
            if ((angle > 30 && angle < 60) || (angle > 120 && angle < 150))
            {
                return;
            }
            SwapDirection(_deltaPosition);
        }
    }

    /// <summary>
    /// OnMouseUp
    /// </summary>
    private void OnMouseUp()
    {
        // While the tutorial mask is shown, release does not reset sorting or scale.
        if (SceneSingleton<PlayStage>.Instance.goFTUEMask.activeInHierarchy == true)
        {
            return;
        }

        SetSortingOrder(0);
        DOTween.Kill(_tweenSwapScale);
        

        // Release only restores visuals; the swap state is left for the swap tweens or ResetSwap
        // to clear.
        ScaleNormal();

    }

    public void OnClicked()
    {
        if (SwapLock.IsUserSwapable == false)
        {
            return;
        }

        // Runs only when user swaps are allowed; DoClick itself has no lock check, so other
        // callers can use it directly.
        DoClick();
    }

    /// <summary>
    /// DoClick
    /// </summary>
    public void DoClick()
    {
        // // not swappable but clickable
        if (ItemDef.IsClickable(type))
        {
            // The tap is sent over the network before any local effect runs, using the node's i
            // and j.
            NetworkSender.SendPlayerClick(node.i, node.j);

            if (ItemDef.IsAbility(type))
            {
                // The ability's numeric activeData.type picks which single-breaker gem type the
                // item turns into once the ability is used; a value not listed leaves the type
                // unchanged.
                UseAbility(delegate
                {
                    PowerUpItem abilityData = SceneSingleton<PowerUpController>.Instance.powerUpItems[ability];
                    abilityData.OnUsePressed();
                    if (abilityData.activeData.type == 114)
                    {
                       
                        int iRandomType = PlayStage.RandomRange(0, 2);
                        
                        // A RandomRange result of 0 selects a column breaker and any other result
                        // selects a row breaker.
                        if (iRandomType == 0)
                        {
                            this.type = ITEM_TYPE.GEM_SINGLE_COL;
                        }
                        else
                        {
                            this.type = ITEM_TYPE.GEM_SINGLE_ROW;
                        }
                    }
                    else if (abilityData.activeData.type == 136)
                    {
                        this.type = ITEM_TYPE.GEM_SINGLE_COL;
                    }
                    else if (abilityData.activeData.type == 137)
                    {
                        this.type = ITEM_TYPE.GEM_SINGLE_ROW;
                    }
                    else if (abilityData.activeData.type == 100)
                    {
                        this.type = ITEM_TYPE.GEM_SINGLE_BOMB;
                    }
                    else if (abilityData.activeData.type == 141)
                    {
                        this.type = ITEM_TYPE.GEM_SINGLE_CROSS;
                    }
                    else if (abilityData.activeData.type == 142)
                    {
                        this.type = ITEM_TYPE.GEM_SINGLE_BIGBOMB;
                    }
                });
            }
            else
            {
                // Clickable non-ability items are destroyed straight away, and the board is then
                // searched for matches without using DestroyItem's return value.
                DestroyItem();
                FindMatches();
                // dont care result
            }
        }
    }
    /// <summary>
    /// DoSwap
    /// </summary>
    /// <param name="dir"></param>
    public void DoSwap(SWAP_DIRECTION dir)
    {
        // CENTER is treated as a tap, not a swap.
        if (dir == SWAP_DIRECTION.CENTER)
        {
            DoClick();
            return;
        }

        // Unlike SwapDirection, this path does not check neighbours or Swappable; it maps the
        // direction straight to the adjacent node.
        Node other = null;
        if (dir == SWAP_DIRECTION.LEFT)
        {
            _swapDirection = Vector3.left;
            other = node.Left;
        }
        else if (dir == SWAP_DIRECTION.RIGHT)
        {
            _swapDirection = Vector3.right;
            other = node.Right;
        }
        else if (dir == SWAP_DIRECTION.TOP)
        {
            _swapDirection = Vector3.up;
            other = node.Top;
        }
        else
        {
            _swapDirection = Vector3.down;
            other = node.Bottom;
        }

        _lastDir = dir;

        // The transaction is created first because the following lines read swapTrx for the
        // network message and for Swap.
        SwapTransaction.Add(node, other, node.item, other.item);
        NetworkSender.SendPlayerSwap(swapTrx.nodeFrom.i, swapTrx.nodeFrom.j, _lastDir);

        Swap();
    }

    /// <summary>
    /// SwapDirection
    /// </summary>
    /// <param name="delta"></param>
    private void SwapDirection(Vector3 delta)
    {
        _deltaPosition = delta;

        // Starts from NONE and no partner, so a drag too short or too diagonal to choose a
        // direction ends in ResetSwap.
        _lastDir = SWAP_DIRECTION.NONE;
        Node other = null;

        // Only a drag longer than the computed threshold counts; shorter drags return without
        // clearing swaponce, so the same press can try again.
        if (Vector3.Magnitude(_deltaPosition) > PhysicalDragThreshold.CalculatedDragThresHold)
        {
            if (Mathf.Abs(_deltaPosition.x) > Mathf.Abs(_deltaPosition.y) && _deltaPosition.x > 0)
            {
                _swapDirection.x = 1;
            }
            else if (Mathf.Abs(_deltaPosition.x) > Mathf.Abs(_deltaPosition.y) && _deltaPosition.x < 0)
            {
                _swapDirection.x = -1;
            }
            else if (Mathf.Abs(_deltaPosition.x) < Mathf.Abs(_deltaPosition.y) && _deltaPosition.y > 0)
            {
                _swapDirection.y = 1;
            }
            else if (Mathf.Abs(_deltaPosition.x) < Mathf.Abs(_deltaPosition.y) && _deltaPosition.y < 0)
            {
                _swapDirection.y = -1;
            }

            // Because the delta is old minus new, positive x means the pointer moved left and
            // positive y means it moved down, which is why positive x maps to LEFT and positive y
            // to BOTTOM.
            if (_swapDirection.x > 0)
            {
                _lastDir = SWAP_DIRECTION.LEFT;

                if (node != null && node.Left != null && node.Left.item != null && node.Left.item.Swappable())
                {
                    other = node.Left;
                }
            }
            else if (_swapDirection.x < 0)
            {
                _lastDir = SWAP_DIRECTION.RIGHT;

                if (node != null && node.Right != null && node.Right.item != null && node.Right.item.Swappable())
                {
                    other = node.Right;
                }
            }
            else if (_swapDirection.y > 0)
            {
                _lastDir = SWAP_DIRECTION.BOTTOM;

                if (node != null && node.Bottom != null && node.Bottom.item != null && node.Bottom.item.Swappable())
                {
                    other = node.Bottom;
                }
            }
            else if (_swapDirection.y < 0)
            {
                _lastDir = SWAP_DIRECTION.TOP;

                if (node != null && node.Top != null && node.Top.item != null && node.Top.item.Swappable())
                {
                    other = node.Top;
                }

            }

            // The partner is checked again here before a transaction is created; if no direction
            // was chosen or the neighbour cannot swap, the item is reset.
            if (other != null && other.item != null && other.item.Swappable())
            {
                SwapTransaction.Add(node, other, node.item, other.item);
                // Both null checks undo the press visuals and clear the direction instead of
                // starting tweens with an incomplete transaction.
                if (swapTrx == null)
                {
                    Debug.LogFormat("SwapTransaction is NULL {0}, {1}", node, other);
                    ResetSwap();
                }
                else if (swapTrx.nodeFrom == null)
                {
                    Debug.LogFormat("SwapTransaction NodeFrom is NULL {0}, destroying = {1}", this, destroying);
                    ResetSwap();
                }
                else
                {
                    NetworkSender.SendPlayerSwap(swapTrx.nodeFrom.i, swapTrx.nodeFrom.j, _lastDir);
                    Swap();
                }
            }
            else
            {
                ResetSwap();
            }
            // Clears the arming flag, so a single press makes at most one swap attempt once the
            // threshold is passed.
            swaponce = false;
        }
    }

    /// <summary>
    /// Swap
    /// </summary>
    public void Swap()
    {
        // Nothing moves without both a chosen direction and a transaction.
        if (_swapDirection == Vector3.zero || swapTrx == null)
        {
            return;
        }

        // Both items tween to each other's positions over the same swapTime; only the first tween
        // carries the start and complete callbacks, so OnCompleteSwap runs once per swap.
        _tweenSwapPos1 = LeanTween.move(gameObject, swapTrx.nodeTo.itemPosition, Configure.Instance.swapTime)
            .setOnStart(OnStartSwap)
            .setOnComplete(OnCompleteSwap)
            .id;
        _tweenSwapPos2 = LeanTween.move(swapTrx.itemTo.gameObject, swapTrx.nodeFrom.itemPosition, Configure.Instance.swapTime).id;

        ScaleNormal();
    }

    /// <summary>
    /// CancelSwap
    /// </summary>
    public void CancelSwap()
    {
        // Cancels whichever pair of position tweens is running, forward or return, zeroes their
        // ids so later isTweening checks see nothing, and then rolls the transaction back.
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

    /// <summary>
    /// OnStartSwap
    /// </summary>
    public void OnStartSwap()
    {
        SetSortingOrder(1);
        // A clickable item being swapped cancels any pending press on its SpecialItemButton.
        if (ItemDef.IsClickable(type))
        {
            var pow = GetComponent<SpecialItemButton>();
            if (pow != null)
            {
                pow.Cancel();
            }
        }
        Singleton<AudioManager>.Instance.SwapAudio();

        // Without continuous matching, input stays locked from here until the swap is undone or
        // the board settles.
        if (Configure.Instance.isContinuousMatch == false)
        {
            SwapLock.Local = true;
        }

        SceneSingleton<PlayStage>.Instance.LastCleanWeed = false;
        board.HideHint();
        // Hides any hint and resets the board's drop timing at the start of every swap.
        board.dropTime = 1;
    }

    /// <summary>
    /// OnCompleteSwap
    /// </summary>
    public void OnCompleteSwap()
    {
        SetSortingOrder(0);

        // The ids are zeroed before the null check, so a missing transaction still leaves no stale
        // tween ids.
        _tweenSwapPos1 = 0;
        _tweenSwapPos2 = 0;

        if (swapTrx == null)
        {
            return;
        }

        // Predicts matches for each item in the cell it moved into: horzCount for the partner at
        // the origin cell and vertCount for this item at the target cell.
        int horzCount = swapTrx.nodeFrom.PredictMatches(swapTrx.itemTo, FIND_DIRECTION.NONE, 3);
        int vertCount = swapTrx.nodeTo.PredictMatches(swapTrx.itemFrom, FIND_DIRECTION.NONE, 3);
        bool bPowerMatch = false;
        
        Item itemFrom = this;
        Item itemTo = swapTrx.itemTo;

        // A power match happens when either item is a rainbow and the other passes
        // RainbowSwappable, or when both are power gems.
        if (ItemDef.IsRainBow(this))
        {
            if (ItemDef.RainbowSwappable(itemTo) == false)
            {
                bPowerMatch = false;
            }
            else
            {
                bPowerMatch = true;
            }
        }
        else if (ItemDef.IsRainBow(itemTo))
        {
            if (ItemDef.RainbowSwappable(itemFrom) == false)
            {
                bPowerMatch = false;
            }
            else
            {
                bPowerMatch = true;
            }
        }
        else if (ItemDef.IsPowerGem(itemFrom) && ItemDef.IsPowerGem(itemTo))
        {
            bPowerMatch = true;
        }

        // With no match on either side and no power combination, both items tween back, and
        // OnCompleteSwapBack then rolls back the transaction.
        if (vertCount <= 0 && horzCount <= 0 && !bPowerMatch)
        {
            _tweenSwapPosBack1 = LeanTween.move(gameObject, swapTrx.nodeFrom.itemPosition, Configure.Instance.swapTime)
            .setOnStart(OnStartSwapBack)
            .setOnComplete(OnCompleteSwapBack).id;
            _tweenSwapPosBack2 = LeanTween.move(swapTrx.itemTo.gameObject, swapTrx.nodeTo.itemPosition, Configure.Instance.swapTime).id;
        }
        else
        {
            // Committing the transaction fixes the new positions before any destruction or match
            // search reads the board.
            SwapTransaction.Commit(swapTrx);
            if (bPowerMatch)
            {
                // All four combination handlers are called; each one tests for its own pairing and
                // acts only on that, and DestroyItem's destroying guard stops an item from being
                // destroyed twice.
                CrossSweepDestroy(this, itemTo);
                BigBombDestroy(this, itemTo);
                ExplosiveSweepDestroy(this, itemTo);
                RainbowDestroy(this, itemTo);
            }
            else
            {
                if (!Configure.Instance.noSpecialGem)
                {
                    // A four-in-a-line marks the item that made it to become a row or column
                    // breaker, chosen by the swap axis. For example, a horizontal swap gives a
                    // direction with dominant x, so a row gem. Fours are checked before fives, and
                    // this item's count before the partner's.
                    if (vertCount == 4)
                    {
                        SetNextColRowPowerGem(gameObject.transform.position - itemTo.transform.position);
                    }
                    else if (horzCount == 4)
                    {
                        itemTo.SetNextColRowPowerGem(gameObject.transform.position - itemTo.transform.position);
                    }
                    else if (vertCount >= 5)
                    {
                        // Five or more in a line queues a rainbow gem in place of the item that
                        // made the match.
                        next = ITEM_TYPE.GEM_RAINBOW;
                    }
                    else if (horzCount >= 5)
                    {
                        itemTo.next = ITEM_TYPE.GEM_RAINBOW;
                    }
                }
            
                // The special type stored in next is created only when OnCompleteDestroy runs for
                // the matched item.
                FindMatches();
            }
        }
    }

    /// <summary>
    /// OnStartSwapBack
    /// </summary>
    public void OnStartSwapBack()
    {
        SetSortingOrder(1);
        Singleton<AudioManager>.Instance.SwapBackAudio();
    }

    /// <summary>
    /// OnCompleteSwapBack
    /// </summary>
    public void OnCompleteSwapBack()
    {
        SetSortingOrder(0);

        _tweenSwapPosBack1 = 0;
        _tweenSwapPosBack2 = 0;

        // Releases the lock taken in OnStartSwap before the transaction is undone.
        if (Configure.Instance.isContinuousMatch == false)
        {
            SwapLock.Local = false;
        }

        SwapTransaction.Rollback(swapTrx);
    }

    /// <summary>
    /// ResetSwap
    /// </summary>
    public void ResetSwap()
    {
        // Restores scale, sorting and direction and detaches the transaction, which also makes
        // IsSwapping false.
        DOTween.Kill(_tweenSwapScale);
        ScaleNormal();

        SetSortingOrder(0);
        _swapDirection = Vector3.zero;
        swapTrx = null;
    }

    /// <summary>
    /// ReleaseItem
    /// </summary>
    public void ReleaseItem()
    {
        // swap
        ResetSwap();

        // A zapped gem's counter is unregistered from the stage and destroyed, because the counter
        // is a child object that must not travel back to the pool with this item.
        if (_counter != null)
        {
            SceneSingleton<PlayStage>.Instance.RemoveZap(this);
            Destroy(_counter.gameObject);
        }

        // The object is deactivated before its fields are reset, and the reset covers every flag
        // and type so a pooled item starts its next use with no leftover state.
        gameObject.SetActive(false);

        _renderer.color = Color.white;

        transform.localScale = Vector3.one;
        transform.localRotation = Quaternion.identity;

        // etc
        destroying = false;
        dropping = false;
        changing = false;
        destroyingItemOnly = false;

        swapTrx = null;

        // type
        type = ITEM_TYPE.NONE;

        // next
        next = ITEM_TYPE.NONE;

        // prev
        prev = ITEM_TYPE.NONE;

        // effect
        effect = BREAKER_EFFECT.NORMAL;

        // destroyPos
        destroyPos = Vector3.zero;

        // drop
        _animator.enabled = false;
        // Kills any DOTween still on the transform so a late callback cannot act on the item once
        // it is pooled.
        transform.DOKill();

        UnityPooler.GameObjectPool.Release(gameObject);
    }
    #endregion

    #region [ Temporary - Find Matches ]

    /// <summary>
    /// ScaleParticles
    /// </summary>
    /// <param name="fScale"></param>
    private void ScaleParticles(float fScale = 1.0f)
    {
        // Sizes come from the stored base sizes, so fScale is absolute. For example, a base of 0.5
        // with scale 1.2 gives 0.6, and the default 1.0 returns it to 0.5; each system is
        // restarted so the new size is visible at once.
        for (int i = 0; i < fxParticles.Length; i++)
        {
            var ps = fxParticles[i].main;
            ps.startSize = particleSizes[i] * fScale;

            fxParticles[i].Stop();
            fxParticles[i].Play();
        }
    }

    /// <summary>
    /// ScaleNormal
    /// </summary>
    private void ScaleNormal()
    {
        ScaleParticles();
        // Used wherever a press or swap ends; the scale tween is not stored, so it is not killed
        // with _tweenSwapScale.
        transform.DOScale(Vector3.one, Configure.Instance.swapTime);
    }

    /// <summary>
    /// SetSortingOrder
    /// </summary>
    /// <param name="order"></param>
    public void SetSortingOrder(int order)
    {
        if (_renderer != null)
        {
            // The sub-icon and every child particle renderer sit one order above the main sprite
            // so they draw over it.
            _renderer.sortingOrder = order;
            if (_subRenderer != null)
            {
                _subRenderer.sortingOrder = order + 1;
            }

            ParticleSystemRenderer[] ps = this.GetComponentsInChildren<ParticleSystemRenderer>();
            foreach (var p in ps)
            {
                p.sortingOrder = order + 1;
            }
        }
    }

    /// <summary>
    /// SetSortingOrder
    /// </summary>
    /// <param name="order"></param>
    public void SetSortingOrder(string layerName, int order)
    {
        if (_renderer != null)
        {
            _renderer.sortingLayerName = layerName;
            _renderer.sortingOrder = order;

            if (_subRenderer != null)
            {
                _subRenderer.sortingOrder = order + 1;
            }

            // Each child particle and sprite renderer gets its own increasing order above the
            // base. GetComponentsInChildren also returns components on this GameObject, so the
            // main renderer can be reassigned in the sprite loop.
            ParticleSystemRenderer[] ps = this.GetComponentsInChildren<ParticleSystemRenderer>();
            for (int i = 0; i < ps.Length; i++)
            {
                ps[i].sortingLayerName = layerName;
                ps[i].sortingOrder = order + (i + 1);
            }

            SpriteRenderer[] spr = this.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < spr.Length; i++)
            {
                spr[i].sortingLayerName = layerName;
                spr[i].sortingOrder = order + (i + 1);
            }

        }
    }
    /// <summary>
    /// GenerateColor
    /// </summary>
    /// <param name="except"></param>
    public void GenerateColor(ITEM_TYPE except)
    {
        // Builds the candidates from available gem types that differ from the Top, Left and Right
        // neighbours' types and from except; the loop's local type shadows the field.
        List<ITEM_TYPE> list = new List<ITEM_TYPE>();

        for (int i = 0; i < PlayManager.AvailableGems.Count; i++)
        {
            ITEM_TYPE type = PlayManager.AvailableGems[i];
            bool valid = true;

            Node nCheck = null;

            nCheck = node.Top;

            if (nCheck != null && nCheck.item != null)
            {
                if (nCheck.item.type == type)
                {
                    valid = false;
                }
            }

            nCheck = node.Left;

            if (nCheck != null && nCheck.item != null)
            {
                if (nCheck.item.type == type)
                {
                    valid = false;
                }
            }

            nCheck = node.Right;

            if (nCheck != null && nCheck.item != null)
            {
                if (nCheck.item.type == type)
                {
                    valid = false;
                }
            }

            if (valid && type != except)
            {
                list.Add(type);
            }
        }

        // A random fallback is drawn first; it is used only when every candidate was filtered out.
        int rand = PlayStage.RandomRange(0, PlayManager.AvailableGems.Count);

        ITEM_TYPE target = PlayManager.AvailableGems[rand];

        if (list.Count > 0)
        {
            target = list[PlayStage.RandomRange(0, list.Count)];
        }

        // If the fallback is the excluded type, the next entry in the list is taken instead,
        // wrapping around. For example, with five types and rand 4, index (4 + 1) % 5 = 0 is used.
        if (target == except)
        {
            target = PlayManager.AvailableGems[(rand + 1) % PlayManager.AvailableGems.Count];
        }

        // The node performs the actual change, not this method.
        node.ChangeItem(target);
    }

    /// <summary>
    /// RestoreZappedGem
    /// </summary>
    public void RestoreZappedGem()
    {
        // Only zapped gems have a counter, so this does nothing for any other item.
        if (_counter != null)
        {
            _counter.PlayRestore();
        }
    }

    /// <summary>
    /// DestroyItem
    /// </summary>
    public bool DestroyItem()
    {
        // validation
        if (ItemDef.Destroyable(this) == false)
        {
            // An item that cannot be destroyed still damages its node's hp and obstacle, and the
            // call reports false.
            node.HpExplode(true);
            node.ObstacleExplode();
            return false;
        }

        // The destroying flag makes repeat calls harmless, which the sweep and combination code
        // depends on when areas overlap.
        if (destroying)
        {
            return false;
        }

        destroying = true;
        // Every item that starts destroying increments the board counter; each path below that
        // abandons destruction decrements it again, and OnCompleteDestroy decrements it at the
        // end.
        board.destroyingItems++;

        if (ItemDef.IsObstacleCage(type))
        {
            // A cage is broken after half the destroy time by a coroutine, but this path still
            // reports true.
            StartCoroutine(DestroyCage());
        }
        else
        {
            if (ItemDef.IsObstacleFreeze(type))
            {
                // A freeze is broken in a coroutine on the next end-of-frame and reports false,
                // because the gem itself is not destroyed.
                StartCoroutine(DestroyFreeze());
                return false;
            }

            if (ItemDef.IsObstacleMushroom(type) || ItemDef.IsObstacleStump(type))
            {
                // When the obstacle's DestroyCount returns true, this hit is absorbed: the counter
                // and flag are undone and the item stays on the board.
                if (obstacle.DestroyCount())
                {
                    board.destroyingItems--;
                    destroying = false;
                    return false;
                }
            }

            SpriteRenderer sprRenderer = GetComponent<SpriteRenderer>();
            // The fade to half alpha takes half the destroy time and then calls OnStartDestroy for
            // effects and scoring; the scale tween below takes the full time and then calls
            // OnCompleteDestroy.
            sprRenderer.DOFade(0.5f, Configure.Instance.destroyTime / 2.0f).OnComplete(OnStartDestroy);

            // A non-zero destroyPos slides the item toward a combination partner during the first
            // half; zero means the item stays in place.
            if (destroyPos != Vector3.zero)
            {
                transform.DOMove(destroyPos, Configure.Instance.destroyTime / 2.0f);
            }

            ScaleParticles(Configure.Instance.swapGrowScale);

            // destroy effect
            transform.DOScale(Vector3.one * Configure.Instance.swapGrowScale, Configure.Instance.destroyTime).SetEase(SceneSingleton<GemAnimCurves>.Instance.destroyCurve).OnComplete(OnCompleteDestroy);
        }

        return true;
    }

    public void DestroyAbility()
    {
        if (destroying)
        {
            return;
        }

        destroying = true;
        // Abilities are removed from the stage list at once and shrink to zero with a back ease
        // instead of growing, using the same two-callback sequence as DestroyItem.
        SceneSingleton<PlayStage>.Instance.RemoveAbility(this);
        board.destroyingItems++;


        SpriteRenderer sprRenderer = GetComponent<SpriteRenderer>();

        sprRenderer.DOFade(0.5f, Configure.Instance.destroyTime / 2.0f).OnComplete(OnStartDestroy);
        ScaleParticles(Configure.Instance.swapGrowScale);
        transform.DOScale(Vector3.zero, Configure.Instance.destroyTime).SetEase(Ease.InBack).OnComplete(OnCompleteDestroy);

        FindMatches();
    }

    public void DestroyOnFire()
    {
        // Obstacles and abilities are immune to fire; every other item is destroyed without
        // damaging its node's hp or obstacle.
        if (ItemDef.IsObstacle(type))
        {
            return;
        }

        if (ItemDef.IsAbility(type))
        {
            return;
        }

        destroyingItemOnly = true;
        DestroyItem();

    }

    public void DestroyOnBottom()
    {
        // Skips the Destroyable check, so items leaving at the bottom are removed whatever their
        // type, without node damage, and a match search follows.
        if (destroying)
        {
            return;
        }

        destroying = true;
        destroyingItemOnly = true;

        board.destroyingItems++;

        SpriteRenderer sprRenderer = GetComponent<SpriteRenderer>();
        sprRenderer.DOFade(0.5f, Configure.Instance.destroyTime / 2.0f).OnComplete(OnStartDestroy);

        if (destroyPos != Vector3.zero)
        {
            transform.DOMove(destroyPos, Configure.Instance.destroyTime / 2.0f);
        }

        ScaleParticles(Configure.Instance.swapGrowScale);

        // destroy effect
        transform.DOScale(Vector3.one * Configure.Instance.swapGrowScale, Configure.Instance.destroyTime).SetEase(SceneSingleton<GemAnimCurves>.Instance.destroyCurve).OnComplete(OnCompleteDestroy);

        FindMatches();
    }

    /// <summary>
    /// OnStartDestroy
    /// </summary>
    public void OnStartDestroy()
    {
        // Node hp and obstacle damage apply only when the item was destroyed in the normal way,
        // not by fire or at the bottom.
        if (node != null && destroyingItemOnly == false)
        {
            node.HpExplode(false);
            node.ObstacleExplode();
        }

        // Charge and objective collection happen here, at the half-way point of the destroy
        // animation; objectives are skipped in see-saw play.
        SceneSingleton<PlayStage>.Instance.CollectChargePowerup(this);
        if (PlayManager.IsSeeSawPlay == false)
        {
            SceneSingleton<PlayStage>.Instance.CollectObjective(this);
        }

        if (ItemDef.IsRainBow(this))
        {
            SceneSingleton<PlayStage>.Instance.RemoveRainBow(this);
        }

        // obstacle release
        if (obstacle != null)
        {
            obstacle.Release();
            obstacle = null;
        }

        // break effect
        if (effect == BREAKER_EFFECT.EXPLOSIVE_SWEEP_COL)
        {
            BigColumnBreakerExplosion();
        }
        else if (effect == BREAKER_EFFECT.EXPLOSIVE_SWEEP_ROW)
        {
            BigRowBreakerExplosion();
        }
        else if (effect == BREAKER_EFFECT.CROSS_SWEEP)
        {
            CrossBreakerExplosion();
        }
        else if (effect == BREAKER_EFFECT.BIG_BOMB)
        {
            BigBombExplosion();
        }
        else if (effect == BREAKER_EFFECT.NORMAL)
        {
            // Items destroyed by fire or at the bottom always use the plain gem explosion, even
            // when they are special gems.
            if (IsNormalGem() || IsZappedGem() || destroyingItemOnly)
            {
                GemExplosion();
            }
            else if (ItemDef.IsBombPowerGem(this))
            {
                BombBreakerExplosion();
            }
            else if (ItemDef.IsRainBow(this))
            {
                RainbowExplosion();
            }
            else if (ItemDef.IsColPowerGem(this))
            {
                ColumnBreakerExplosion();
            }
            else if (ItemDef.IsRowPowerGem(this))
            {
                RowBreakerExplosion();
            }
            else if (ItemDef.IsCrossPowerGem(this))
            {
                CrossBreakerExplosion();
            }
            else if (type == ITEM_TYPE.GEM_SINGLE_BIGBOMB)
            {
                BigBombExplosion();
            }
        }
    }

    /// <summary>
    /// OnCompleteDestroy
    /// </summary>
    public void OnCompleteDestroy()
    {
        // Colour score is counted only for plain gems without an obstacle.
        if (IsNormalGem())
        {
            SceneSingleton<PlayStage>.Instance.AddColorScore(color);
        }

        // A queued next type spawns a new item in the node, with a sound chosen by its kind,
        // unless nextSound is off; otherwise the node is emptied.
        if (next != ITEM_TYPE.NONE)
        {
            if (ItemDef.IsBombPower(next))
            {
                if (nextSound)
                {
                    Singleton<AudioManager>.Instance.BombAudio();
                }
            }
            else if (ItemDef.IsRowPower(next) || ItemDef.IsColPower(next))
            {
                if (nextSound)
                {
                    Singleton<AudioManager>.Instance.SweepAudio();
                }
            }
            else if (ItemDef.IsRainbow(next))
            {
                if (nextSound)
                {
                    Singleton<AudioManager>.Instance.RainbowAudio();
                }
            }

            node.GenerateItem(next);
        }
        else
        {
            node.item = null;
        }

        // destroy items
        if (destroying)
        {
            board.destroyingItems--;

            if (dropping)
            {
                board.droppingItems--;
            }
            ReleaseItem();
        }
    }

    /// <summary>
    /// DestroyFreeze
    /// </summary>
    private IEnumerator DestroyFreeze()
    {
        // Waiting one frame lets the current round of destruction finish before the freeze is
        // undone.
        yield return new WaitForEndOfFrame();

        if (destroying)
        {
            board.destroyingItems--;
            destroying = false;
        }

        // When the obstacle's DestroyCount returns false, the saved prev type is restored as a
        // plain gem, which also releases the obstacle through SetGeneral.
        if (obstacle.DestroyCount() == false)
        {
            SetGeneral(prev);
            prev = ITEM_TYPE.NONE;
        }
    }

    /// <summary>
    /// DestroyCage
    /// </summary>
    private IEnumerator DestroyCage()
    {
        // Waits half the destroy time, matching the point where normal items reach OnStartDestroy.
        yield return new WaitForSeconds(Configure.Instance.destroyTime / 2.0f);

        if (destroying)
        {
            board.destroyingItems--;
            destroying = false;
        }

        if (obstacle.DestroyCount() == false)
        {
            SetGeneral(prev);
            prev = ITEM_TYPE.NONE;
            // Unlike a freeze, a broken cage triggers a match search, because the restored gem may
            // complete a line.
            FindMatches();
        }
    }
    #endregion

    #region [ New - Find Matches ]

    /// <summary>
    /// FindMatches
    /// </summary>
    private void FindMatches()
    {
        board.FindMatches();
    }

    /// <summary>
    /// GemExplosion
    /// </summary>
    private void GemExplosion()
    {
        Singleton<AudioManager>.Instance.GemExplodeAudio();

        GameObject origin = null;

        // Chooses an explosion prefab by gem type; any type not listed spawns no effect, though
        // the sound still plays.
        switch (type)
        {
            // blue
            case ITEM_TYPE.GEM_WATER:
                origin = Resources.Load<GameObject>("Effects/Explosion/fx_gem_blue");
                break;
            // green
            case ITEM_TYPE.GEM_LIFE:
                origin = Resources.Load<GameObject>("Effects/Explosion/fx_gem_green");
                break;
            // orange
            case ITEM_TYPE.GEM_EARTH:
                origin = Resources.Load<GameObject>("Effects/Explosion/fx_gem_orange");
                break;
            // purple
            case ITEM_TYPE.GEM_WIND:
                origin = Resources.Load<GameObject>("Effects/Explosion/fx_gem_purple");
                break;
            // red
            case ITEM_TYPE.GEM_WARMTH:
                origin = Resources.Load<GameObject>("Effects/Explosion/fx_gem_red");
                break;
            // yellow
            case ITEM_TYPE.GEM_SOLAR:
                origin = Resources.Load<GameObject>("Effects/Explosion/fx_gem_yellow");
                break;
            default:
                break;
        }

        if (origin != null)
        {
            GameObject go = UnityPooler.GameObjectPool.Get(origin);
            go.transform.position = transform.position;
        }
    }

    /// <summary>
    /// BigBombExplosion
    /// </summary>
    private void BigBombExplosion()
    {
        Singleton<AudioManager>.Instance.BombMergeExplodeAudio();
        // The area damage runs before the effect is spawned at the node's item position.
        DoubleBombDestroy();

        GameObject go = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/fx_breaker_bomb"));
        if (go != null)
        {
            go.transform.position = node.itemPosition;
        }
    }

    /// <summary>
    /// BombBreakerExplosion
    /// </summary>
    private void BombBreakerExplosion()
    {
        Singleton<AudioManager>.Instance.BombExplodeAudio();
        BombDestroy();
        GameObject go = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/fx_breaker_bomb"));
        if (go != null)
        {
            go.transform.position = node.itemPosition;
        }
    }

    /// <summary>
    /// RainbowExplosion
    /// </summary>
    public void RainbowExplosion(bool isDoubleRainbow = false)
    {
        if (isDoubleRainbow)
        {
            Singleton<AudioManager>.Instance.RainbowMergeExplodeAudio();
        }
        else
        {
            Singleton<AudioManager>.Instance.RainbowExplodeAudio();
        }

        GameObject go = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/fx_breaker_rainbow"));
        if (go != null)
        {
            ParticleSystem[] ps = go.GetComponentsInChildren<ParticleSystem>();

            foreach (var f in ps)
            {
                var main = f.main;
                var minmax = main.startColor;
                Color32 c = (Color32)minmax.color;

                // The colour index recolours every child particle while keeping its alpha; indices
                // not listed get white.
                switch (color)
                {
                    case 5:
                        minmax.color = new Color32(0, 171, 255, c.a);
                        break;

                    case 2:
                        minmax.color = new Color32(83, 255, 0, c.a);
                        break;

                    case 6:
                        minmax.color = new Color32(255, 142, 0, c.a);
                        break;

                    case 1:
                        minmax.color = new Color32(203, 44, 238, c.a);
                        break;

                    case 3:
                        minmax.color = new Color32(255, 0, 0, c.a);
                        break;

                    case 4:
                        minmax.color = new Color32(255, 216, 0, c.a);
                        break;

                    default:
                        minmax.color = new Color32(255, 255, 255, c.a);
                        break;
                }
                // The edited gradient is a copy and must be written back to take effect.
                main.startColor = minmax;
            }

            go.transform.position = node.itemPosition;
        }
    }

    /// <summary>
    /// ColumnBreakerExplosion
    /// </summary>
    private void ColumnBreakerExplosion()
    {
        Singleton<AudioManager>.Instance.SweepExplodeAudio();
        Singleton<QuestManager>.Instance.Complete(109);
        ColSweepDestroy();
    }

    /// <summary>
    /// BigColumnBreakerExplosion
    /// </summary>
    private void BigColumnBreakerExplosion()
    {
        Singleton<AudioManager>.Instance.SweepExplodeAudio();
        // Sweeps the item's column and its neighbours, clamped at the board edges. For example, j
        // = 0 sweeps columns 0 and 1, j = MAX_COL - 1 sweeps the last two, and any other j sweeps
        // three columns.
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

    /// <summary>
    /// CrossBreakerExplosion
    /// </summary>
    private void CrossBreakerExplosion()
    {
        Singleton<AudioManager>.Instance.SweepMergeExplodeAudio();
        // A cross clears both the item's own column and its own row.
        ColSweepDestroy();
        RowSweepDestroy();
    }

    /// <summary>
    /// RowBreakerExplosion
    /// </summary>
    private void RowBreakerExplosion()
    {
        Singleton<AudioManager>.Instance.SweepExplodeAudio();
        Singleton<QuestManager>.Instance.Complete(109);
        RowSweepDestroy();
    }

    /// <summary>
    /// BigRowBreakerExplosion
    /// </summary>
    private void BigRowBreakerExplosion()
    {
        Singleton<AudioManager>.Instance.SweepExplodeAudio();
        // Same edge clamping as the column version, applied to rows i - 1, i and i + 1.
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
    /// AbilityExplosion
    /// </summary>
    private void AbilityExplosion(int powerupColor)
    {
        Singleton<AudioManager>.Instance.BombExplodeAudio();
        GameObject go = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/fx_bloom"));
        if (go != null)
        {
            var ps = go.GetComponentsInChildren<ParticleSystem>();

            // Only when coloured bloom is enabled: particles are recoloured in order until the
            // first one named glow, which stops the loop and leaves it and any later systems
            // unchanged.
            if (Configure.Instance.isBloomColored)
            {
                foreach (var p in ps)
                {
                    if (p.name == "glow")
                    {
                        break;
                    }

                    var main = p.main;
                    var minmax = main.startColor;
                    Color32 c = (Color32)minmax.color;

                    switch (powerupColor)
                    {
                        case 5:
                            minmax.color = new Color32(0, 171, 255, c.a);
                            break;

                        case 2:
                            minmax.color = new Color32(83, 255, 0, c.a);
                            break;

                        case 6:
                            minmax.color = new Color32(255, 142, 0, c.a);
                            break;

                        case 1:
                            minmax.color = new Color32(203, 44, 238, c.a);
                            break;

                        case 3:
                            minmax.color = new Color32(255, 0, 0, c.a);
                            break;

                        case 4:
                            minmax.color = new Color32(255, 216, 0, c.a);
                            break;

                        default:
                            minmax.color = new Color32(255, 255, 255, c.a);
                            break;
                    }
                    main.startColor = minmax;
                }
            }
            go.transform.position = transform.position;
        }
    }

    /// <summary>
    /// DoubleBombDestroy
    /// </summary>
    private void DoubleBombDestroy()
    {
        Singleton<QuestManager>.Instance.Complete(110);
        // Takes the larger neighbourhood around the node; boulders are skipped, and each rainbow
        // hit also clears a randomly chosen gem colour across the board.
        List<Item> list = SceneSingleton<PlayStage>.Instance.ItemAround25(node);

        int count = 0;

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != null)
            {
                if (list[i].IsObstacleBoulder() == false)
                {
                    if (ItemDef.IsRainBow(list[i]))
                    {
                        board.DestroyRainbow(ItemDef.GetColor(SceneSingleton<PowerUpController>.Instance.GetRandomGem()));
                    }
                    list[i].DestroyItem();
                    ++count;
                }
            }
        }

        FindMatches();
    }

    /// <summary>
    /// BombDestroy
    /// </summary>
    private void BombDestroy()
    {
        Singleton<QuestManager>.Instance.Complete(110);
        // Uses the node's nine-cell neighbourhood; rainbows and power gems caught in the blast
        // each add to the stage's combo count before being destroyed.
        List<Item> list = node.ItemAround9;

        int count = 0;

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != null)
            {
                if (list[i].IsObstacleBoulder() == false)
                {
                    if (ItemDef.IsRainBow(list[i]))
                    {
                        SceneSingleton<PlayStage>.Instance.ComboCount += 1;
                        board.DestroyRainbow(ItemDef.GetColor(SceneSingleton<PowerUpController>.Instance.GetRandomGem()));
                    }
                    if (ItemDef.IsPowerGem(list[i]))
                    {
                        SceneSingleton<PlayStage>.Instance.ComboCount += 1;
                    }
                    list[i].DestroyItem();
                    ++count;
                }
            }
        }

        FindMatches();
    }

    /// <summary>
    /// ColSweepDestroy
    /// </summary>
    /// <param name="col"></param>
    private void ColSweepDestroy(int col = -1)
    {
        List<Node> colList = new List<Node>();
        Vector3 posCol = node.itemPosition;
        // With the default -1 the item's own column is swept; otherwise the given column is swept
        // and the effect is centred on that column's node in the item's row.
        if (col == -1)
        {
            colList = board.ColumnItems(node.i, node.j);
        }
        else
        {
            colList = board.ColumnItems(node.i, col);
            posCol = board.GetNode(node.i, col).itemPosition;
        }

        int count = 0;

        // Tracks the lowest and highest node y to set how far the two stripes travel. Both start
        // at 0, so the low bound never rises above 0 and the high bound never drops below 0.
        float fUpTop = 0;
        float fDownTop = 0;
        for (int i = 0; i < colList.Count; i++)
        {
            if (fUpTop > colList[i].itemPosition.y)
            {
                fUpTop = colList[i].itemPosition.y;
            }

            if (fDownTop < colList[i].itemPosition.y)
            {
                fDownTop = colList[i].itemPosition.y;
            }


            if (colList[i].item != null)
            {
                if (ItemDef.IsRainBow(colList[i].item))
                {
                    SceneSingleton<PlayStage>.Instance.ComboCount += 1;
                    board.DestroyRainbow(ItemDef.GetColor(SceneSingleton<PowerUpController>.Instance.GetRandomGem()));
                }
                if (ItemDef.IsPowerGem(colList[i].item))
                {
                    SceneSingleton<PlayStage>.Instance.ComboCount += 1;
                }
                colList[i].item.DestroyItem();
                ++count;
            }
            else
            {
                // Empty nodes that still have hp take damage, so cell obstacles in the line are
                // hit too.
                if (colList[i].hp != null)
                {
                    colList[i].HpExplode(true);
                }
            }
        }

        // effect
        {
            GameObject fxCenter = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/fx_sweep_center"));
            GameObject stripeUp = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/fx_sweep"));
            GameObject stripeDown = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/fx_sweep"));

            if (fxCenter != null)
            {
                fxCenter.transform.position = posCol;
            }

            if (stripeUp != null && stripeDown != null)
            {
                stripeUp.transform.position = posCol;
                stripeDown.transform.position = posCol;

                float fSweepWidthOffset = 0f;
                // Each stripe returns itself to the pool when its 0.7-second move ends; the centre
                // effect is not released here.
                stripeUp.transform.DOMoveY(fUpTop - fSweepWidthOffset, 0.7f).SetEase(Ease.OutExpo).OnComplete(() => UnityPooler.GameObjectPool.Release(stripeUp));
                stripeDown.transform.DOMoveY(fDownTop + fSweepWidthOffset, 0.7f).SetEase(Ease.OutExpo).OnComplete(() => UnityPooler.GameObjectPool.Release(stripeDown));
            }
        }

        FindMatches();
    }

    /// <summary>
    /// RowSweepDestroy
    /// </summary>
    /// <param name="row"></param>
    public void RowSweepDestroy(int row = -1)
    {
        List<Node> rowList = new List<Node>();
        Vector3 posRow = node.itemPosition;
        // With the default -1 the item's own row is swept; otherwise the given row is swept and
        // the effect is centred on that row's node in the item's column.
        if (row == -1)
        {
            rowList = board.RowItems(node.i, node.j);
        }
        else
        {
            rowList = board.RowItems(row, node.j);
            posRow = board.GetNode(row, node.j).itemPosition;
        }

        int count = 0;

        // Holds the smallest and largest node x, both starting at 0, for the left and right stripe
        // targets.
        float fLeftRight = 0;
        float fRightRight = 0;
        for (int i = 0; i < rowList.Count; i++)
        {
            if (fLeftRight > rowList[i].itemPosition.x)
            {
                fLeftRight = rowList[i].itemPosition.x;
            }

            if (fRightRight < rowList[i].itemPosition.x)
            {
                fRightRight = rowList[i].itemPosition.x;
            }

            if (rowList[i].item != null)
            {
                if (ItemDef.IsRainBow(rowList[i].item))
                {
                    SceneSingleton<PlayStage>.Instance.ComboCount += 1;
                    board.DestroyRainbow(ItemDef.GetColor(SceneSingleton<PowerUpController>.Instance.GetRandomGem()));
                }
                if (ItemDef.IsPowerGem(rowList[i].item))
                {
                    SceneSingleton<PlayStage>.Instance.ComboCount += 1;
                }
                rowList[i].item.DestroyItem();
                ++count;
            }
            else
            {
                if (rowList[i].hp != null)
                {
                    rowList[i].HpExplode(true);
                }
            }
        }

        // effect
        {
            GameObject fxCenter = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/fx_sweep_center"));
            GameObject stripeLeft = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/fx_sweep"));
            GameObject stripeRight = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/fx_sweep"));

            if (fxCenter != null)
            {
                fxCenter.transform.position = posRow;
            }

            if (stripeLeft != null && stripeRight != null)
            {
                stripeLeft.transform.position = posRow;
                stripeRight.transform.position = posRow;

                float fSweepWidthOffset = 0f;
                stripeLeft.transform.DOMoveX(fLeftRight - fSweepWidthOffset, 0.7f).SetEase(Ease.OutExpo).OnComplete(() => UnityPooler.GameObjectPool.Release(stripeLeft));
                stripeRight.transform.DOMoveX(fRightRight + fSweepWidthOffset, 0.7f).SetEase(Ease.OutExpo).OnComplete(() => UnityPooler.GameObjectPool.Release(stripeRight));
            }
        }

        FindMatches();
    }

    /// <summary>
    /// RainbowDestroy
    /// </summary>
    /// <param name="thisItem"></param>
    /// <param name="otherItem"></param>
    public void RainbowDestroy(Item thisItem, Item otherItem)
    {
        // Nothing happens unless both items can be destroyed.
        if (ItemDef.Destroyable(thisItem) == false || ItemDef.Destroyable(otherItem) == false)
        {
            return;
        }

        if (ItemDef.IsRainBow(thisItem))
        {
            // A rainbow paired with a normal gem, power gem, fire, void or blight insect clears
            // every item of the partner's colour through the stage.
            if (otherItem.IsNormalGem() || ItemDef.IsPowerGem(otherItem) || otherItem.type == ITEM_TYPE.OBSTACLE_FIRE || otherItem.type == ITEM_TYPE.OBSTACLE_VOID || otherItem.IsObstacleBlightInsect())
            {
                SceneSingleton<PlayStage>.Instance.DestroyRainbow(thisItem, otherItem.color);
            }
            else if (ItemDef.IsRainBow(otherItem))
            {
                // Two rainbows trigger the board-wide double clear, and this item grows and then
                // destroys itself through ChangeToBig.
                Singleton<QuestManager>.Instance.Complete(115);
                board.DestroyDoubleRainbow();
                thisItem.ChangeToBig(otherItem);
            }
        }
        else if (ItemDef.IsRainBow(otherItem))
        {
            if (thisItem.IsNormalGem() || ItemDef.IsPowerGem(thisItem) || thisItem.type == ITEM_TYPE.OBSTACLE_FIRE || thisItem.type == ITEM_TYPE.OBSTACLE_VOID || thisItem.IsObstacleBlightInsect())
            {
                SceneSingleton<PlayStage>.Instance.DestroyRainbow(otherItem, thisItem.color);
            }
            else if (ItemDef.IsRainBow(thisItem))
            {
                Singleton<QuestManager>.Instance.Complete(115);
                board.DestroyDoubleRainbow();
                thisItem.ChangeToBig(otherItem);
            }
        }
    }

    /// <summary>
    /// CrossSweepDestroy
    /// </summary>
    /// <param name="thisItem"></param>
    /// <param name="otherItem"></param>
    private void CrossSweepDestroy(Item thisItem, Item otherItem)
    {
        if (thisItem == null || otherItem == null)
        {
            return;
        }

        // Two line breakers merge into a cross: this item carries CROSS_SWEEP, the partner has no
        // effect and slides onto this item's position, and the first pairing that matches returns.
        if (ItemDef.IsRowPowerGem(thisItem) || ItemDef.IsColPowerGem(thisItem))
        {
            if (ItemDef.IsRowPowerGem(otherItem) || ItemDef.IsColPowerGem(otherItem))
            {
                Singleton<QuestManager>.Instance.Complete(112);
                thisItem.effect = BREAKER_EFFECT.CROSS_SWEEP;
                otherItem.effect = BREAKER_EFFECT.NONE;
                otherItem.destroyPos = thisItem.transform.position;
                thisItem.DestroyItem();
                otherItem.DestroyItem();
                return;
            }
        }

        if (ItemDef.IsRowPowerGem(thisItem) || ItemDef.IsColPowerGem(thisItem))
        {
            // A line breaker with a rainbow also clears the breaker's colour across the board
            // before both are destroyed.
            if (ItemDef.IsRainBow(otherItem))
            {
                Singleton<QuestManager>.Instance.Complete(116);
                thisItem.effect = BREAKER_EFFECT.CROSS_SWEEP;
                otherItem.effect = BREAKER_EFFECT.NONE;
                otherItem.destroyPos = thisItem.transform.position;
                board.DestroyRainbow(thisItem.color);
                thisItem.DestroyItem();
                otherItem.DestroyItem();
                return;
            }
        }

        if (ItemDef.IsRainBow(thisItem))
        {
            if (ItemDef.IsRowPowerGem(otherItem) || ItemDef.IsColPowerGem(otherItem))
            {
                Singleton<QuestManager>.Instance.Complete(116);
                thisItem.effect = BREAKER_EFFECT.CROSS_SWEEP;
                otherItem.effect = BREAKER_EFFECT.NONE;
                otherItem.destroyPos = thisItem.transform.position;
                board.DestroyRainbow(otherItem.color);
                thisItem.DestroyItem();
                otherItem.DestroyItem();
                return;
            }
        }  
    }

    /// <summary>
    /// BigBombDestroy
    /// </summary>
    /// <param name="thisItem"></param>
    /// <param name="otherItem"></param>
    private void BigBombDestroy(Item thisItem, Item otherItem)
    {
        if (thisItem == null || otherItem == null)
        {
            return;
        }

        // This item always carries the BIG_BOMB effect, so the larger blast happens at its node;
        // when a rainbow is involved, the bomb's colour is cleared first.
        if (ItemDef.IsBombPowerGem(thisItem) && ItemDef.IsBombPowerGem(otherItem))
        {
            Singleton<QuestManager>.Instance.Complete(113);
            thisItem.effect = BREAKER_EFFECT.BIG_BOMB;
            otherItem.effect = BREAKER_EFFECT.NONE;
            otherItem.destroyPos = thisItem.transform.position;
            thisItem.DestroyItem();
            otherItem.DestroyItem();
        }
        else if (ItemDef.IsBombPowerGem(thisItem) && ItemDef.IsRainBow(otherItem))
        {
            Singleton<QuestManager>.Instance.Complete(117);
            thisItem.effect = BREAKER_EFFECT.BIG_BOMB;
            otherItem.effect = BREAKER_EFFECT.NONE;
            otherItem.destroyPos = thisItem.transform.position;
            board.DestroyRainbow(thisItem.color);
            thisItem.DestroyItem();
            otherItem.DestroyItem();
        }
        else if (ItemDef.IsRainBow(thisItem) && ItemDef.IsBombPowerGem(otherItem))
        {
            Singleton<QuestManager>.Instance.Complete(117);
            thisItem.effect = BREAKER_EFFECT.BIG_BOMB;
            otherItem.effect = BREAKER_EFFECT.NONE;
            otherItem.destroyPos = thisItem.transform.position;
            board.DestroyRainbow(otherItem.color);
            thisItem.DestroyItem();
            otherItem.DestroyItem();
        }
    }

    /// <summary>
    /// ExplosiveSweepDestroy
    /// </summary>
    /// <param name="thisItem"></param>
    /// <param name="otherItem"></param>
    private void ExplosiveSweepDestroy(Item thisItem, Item otherItem)
    {
        if (thisItem == null || otherItem == null)
        {
            return;
        }

        // A line breaker with a bomb gives this item a widened sweep along the breaker's axis. The
        // partner is counted for objectives, takes a random gem type, and slides in while this
        // item grows through ChangeToBig.
        if (ItemDef.IsRowPowerGem(thisItem) || ItemDef.IsColPowerGem(thisItem))
        {
            if (ItemDef.IsBombPowerGem(otherItem))
            {
                Singleton<QuestManager>.Instance.Complete(114);
                if (ItemDef.IsRowPowerGem(thisItem))
                {
                    thisItem.effect = BREAKER_EFFECT.EXPLOSIVE_SWEEP_ROW;
                }
                else if (ItemDef.IsColPowerGem(thisItem))
                {
                    thisItem.effect = BREAKER_EFFECT.EXPLOSIVE_SWEEP_COL;
                }
                SceneSingleton<PlayStage>.Instance.CollectObjective(otherItem);
                otherItem.type = SceneSingleton<PowerUpController>.Instance.GetRandomGem();
                thisItem.ChangeToBig(otherItem);
                return;
            }
        }

        if (ItemDef.IsRowPowerGem(otherItem) || ItemDef.IsColPowerGem(otherItem))
        {
            if (ItemDef.IsBombPowerGem(thisItem))
            {
                Singleton<QuestManager>.Instance.Complete(114);
                if (ItemDef.IsRowPowerGem(otherItem))
                {
                    thisItem.effect = BREAKER_EFFECT.EXPLOSIVE_SWEEP_ROW;
                }
                else if (ItemDef.IsColPowerGem(otherItem))
                {
                    thisItem.effect = BREAKER_EFFECT.EXPLOSIVE_SWEEP_COL;
                }
                SceneSingleton<PlayStage>.Instance.CollectObjective(otherItem);
                otherItem.type = SceneSingleton<PowerUpController>.Instance.GetRandomGem();
                thisItem.ChangeToBig(otherItem);
                return;
            }
        }
    }

    /// <summary>
    /// SingleBreakerDestroy
    /// </summary>
    private void SingleBreakerDestroy()
    {
        // The break is sent over the network before it is applied locally; a rainbow first clears
        // a random colour.
        NetworkSender.SendSingleBreak(node.i, node.j);
        SceneSingleton<PlayStage>.Instance.HideHint();
        if (ItemDef.IsRainBow(this))
        {
            SceneSingleton<PlayStage>.Instance.DestroyRainbow(ItemDef.GetColor(SceneSingleton<PowerUpController>.Instance.GetRandomGem()));
        }
        DestroyItem();
        FindMatches();
    }

    /// <summary>
    /// ChangeToBig
    /// </summary>
    private void ChangeToBig(Item otherItem)
    {
        // The changing flag also makes the item unswappable, and it prevents a second grow from
        // starting.
        if (changing)
        {
            return;
        }
        changing = true;

        SetSortingOrder(1);
        ScaleParticles(2.5f);
        // The item grows to 2.5 times over changingTime and destroys itself when the tween ends,
        // while the partner moves onto it in half the destroy time.
        transform.DOScale(Vector3.one * 2.5f, Configure.Instance.changingTime).OnComplete(() =>
        {
            DestroyItem();
            FindMatches();
        });
        otherItem.transform.DOMove(transform.position, Configure.Instance.destroyTime / 2.0f);
    }
    #endregion

    #region [ Drop ]

    /// <summary>
    /// Drop
    /// </summary>
    public void Drop()
    {
        // A drop in progress ignores further requests, so the first path given wins.
        if (dropping)
        {
            return;
        }

        dropping = true;
        if (dropPath.Count > 1)
        {
            board.droppingItems++;
            // The path is extended upward in steps of one node size until it starts near the
            // item's current height. For example, 2.2 above the first point with size 1 inserts
            // three points as distance falls from 2.2 to 1.2, 0.2, then -0.8.
            float distance = transform.position.y - dropPath[0].y;
            // The duration multiplier is the path point count, taken before the extension, divided
            // by node size.
            float num = dropPath.Count / board.NodeSize();

            while (distance > 0.1f)
            {
                distance -= board.NodeSize();
                dropPath.Insert(0, dropPath[0] + new Vector3(0, board.NodeSize(), node.itemPosition.z));
            }

            if (num < 0)
            {
                transform.position = dropPath[dropPath.Count - 1];
                Debug.LogError("Drop time is not allowed below zero!!!");
                dropPath.Clear();
                board.droppingItems--;
                dropping = false;
            }
            else
            {
                DOTween.Kill(_tweenMovePath);
                // Any previous path tween is killed first so two paths never drive the transform
                // at once.
                _tweenMovePath = transform.DOPath(dropPath.ToArray(), Configure.Instance.dropTime * num).OnComplete(OnCompleteDrop).id;
            }
        }
        else if (Mathf.Abs(transform.position.x - node.itemPosition.x) > 0.1f || Mathf.Abs(transform.position.y - node.itemPosition.y) > 0.1f)
        {
            board.droppingItems++;
            // Without a path, the item moves straight to its node, and the duration scales with
            // the vertical distance in cells.
            float num = Mathf.Abs(transform.position.y - node.itemPosition.y) / board.NodeSize();
            
            if (num < 0)
            {
                Debug.LogError("Drop time is not allowed below zero!!!");
                dropPath.Clear();
                board.droppingItems--;
                dropping = false;
            }
            else
            {
                AnimationCurve curve = SceneSingleton<GemAnimCurves>.Instance.dropCurve;
                // Short falls use different curves. For example, a fall of 2 cells is under 3.5,
                // so dropCurve2 is used, and it takes dropTime times 2.
                if (num <= 1.5f)
                {
                    curve = SceneSingleton<GemAnimCurves>.Instance.dropCurve3;
                }
                else if (num <= 3.5f)
                {
                    curve = SceneSingleton<GemAnimCurves>.Instance.dropCurve2;
                }

                // Cancels an earlier straight drop so the new tween starts from the current
                // position.
                if (LeanTween.isTweening(_tweenDropPos))
                {
                    LeanTween.cancel(_tweenDropPos);
                }
                _tweenDropPos = LeanTween.move(gameObject, node.itemPosition, Configure.Instance.dropTime * num)
                    .setEase(curve)
                    .setOnComplete( () =>
                    {
                        _tweenDropPos = 0;
                        OnCompleteDrop();
                    }).id;
            }
        }
        else
        {
            // An item already within 0.1 of its cell needs no movement and is never counted as
            // dropping.
            dropping = false;
        }
    }

    /// <summary>
    /// OnComplete
    /// </summary>
    public void OnCompleteDrop()
    {
        // Runs only once per drop, because the flag is cleared at the end; any stray position left
        // by the path is snapped to the node.
        if (dropping)
        {
            PlayDrop();
            Singleton<AudioManager>.Instance.DropAudio();
            // A squared distance over 0.1, roughly 0.32 units, logs the path and snaps the item to
            // its node.
            if ((transform.position - node.itemPosition).sqrMagnitude > 0.1f)
            {
                Debug.LogWarningFormat("OnCompleteDrop Pos Error item={0}, {1}, {2}, {3}", name, transform.position, node.itemPosition, Util.Vector3ToString(dropPath.ToArray()));
                transform.position = node.itemPosition;
            }
            dropPath.Clear();
            board.droppingItems--;
            dropping = false;
            lastDropTime = Time.timeSinceLevelLoad;
        }
    }
    #endregion

    #region [ Animation ]

    /// <summary>
    /// PlayDrop
    /// </summary>
    public void PlayDrop()
    {
        if (_animator != null)
        {
            _animator.enabled = true;
            _animator.SetTrigger("Drop");
        }
    }

    public void PlayHide()
    {
        gameObject.SetActive(false);

        if (_counter != null)
        {
            _counter.ShowFxObj(false);
        }
    }
    /// <summary>
    /// PlayBounce
    /// </summary>
    public void PlayBounce()
    {
        // Bounces only an item that its node still holds, and reactivates it if it was hidden by
        // PlayHide.
        if (node == null || node.item != this)
        {
            return;
        }

        if (gameObject.activeInHierarchy == false)
        {
            gameObject.SetActive(true);

        }

        if (_animator != null)
        {
            _animator.enabled = true;
            _animator.SetTrigger("Bounce");
        }

        if (_counter != null)
        {
            _counter.ShowFxObj(true);
        }
    }

    public bool IsZeroItem(int nCount)
    {
        if (_counter != null)
        {
            // Only zapped gems can report zero; any other item answers false.
            return _counter.IsZero(nCount);
        }

        return false;
    }

    public void PlayUserSwap(bool findMatch, int nCount, bool bLastItem)
    {
        if (_counter == null)
        {
            return;
        }
        // The counter counts down by nCount; on reaching zero the gem reverts to a normal gem of
        // its colour, is unregistered, and loses its counter.
        _counter.PlayReduceNumber(nCount, delegate (bool zero)
        {
            if (zero)
            {
                node.ChangeNormalGemColor(color, 0, false);
                SceneSingleton<PlayStage>.Instance.RemoveZap(this);
                Destroy(_counter.gameObject);                
                // A match search runs only when requested and only for the last item in the batch,
                // so a group of zaps triggers a single search.
                if (findMatch)
                {
                    if (bLastItem)
                    {
                        FindMatches();
                    }
                }
            }
        });
    }
    #endregion

    #region [ Variables ]

    [Header("Parent")]
    public PlayStage board;

    public Node node;

    public static int ITEM_NO;

    [Header("Variables")]
    public int itemNo;

    /// <summary>
    /// Numeric colour index from ItemDef.GetColor; the particle tint switches branch on it.
    /// </summary>
    public int color;

    public ITEM_TYPE type;

    /// <summary>
    /// Type spawned in this node when the item's destruction completes; NONE empties the node.
    /// </summary>
    public ITEM_TYPE next;

    /// <summary>
    /// Type saved when a freeze or cage is applied and restored when the obstacle breaks.
    /// </summary>
    public ITEM_TYPE prev;

    /// <summary>
    /// Combination effect that overrides the type-based explosion in OnStartDestroy.
    /// </summary>
    public BREAKER_EFFECT effect;

    /// <summary>
    /// Index into the power-up controller's item list for ability gems.
    /// </summary>
    public int ability;

    /// <summary>
    /// Target the item slides toward while being destroyed; zero means no slide.
    /// </summary>
    public Vector3 destroyPos;

    /// <summary>
    /// These three flags each make Swappable return false while they are set.
    /// </summary>
    public bool destroying;

    public bool dropping;

    public bool changing;

    /// <summary>
    /// Set for fire and bottom removal so the node is not damaged and the plain gem explosion is
    /// used.
    /// </summary>
    public bool destroyingItemOnly;

    public bool destroyingFinal;

    [Header("Swap")]
    public SwapTransaction swapTrx;

    [Header("Drop")]
    public List<Vector3> dropPath;

    [Header("[ Flying Object ]")]
    public GameObject flyingObj;

    [Header("[ Render ]")]
    public GameObject goSubIcon;

    [Header("[ Obstacle ]")]
    public Obstacle obstacle;

    [Header("[ Particles scaled ]")]
    public ParticleSystem[] fxParticles;
    /// <summary>
    /// DOTween ids are stored as objects for DOTween.Kill, while LeanTween ids are ints and are set
    /// to 0 once their tween completes or is cancelled.
    /// </summary>
    private object _tweenSwapScale;
    private object _tweenMovePath;
    private object _tweenHint;
    private int _tweenSwapPos1;
    private int _tweenSwapPos2;
    private int _tweenSwapPosBack1;
    private int _tweenSwapPosBack2;
    private int _tweenDropPos;

    private Counter _counter;
    private Animator _animator;
    private SpriteRenderer _renderer;
    private SpriteRenderer _subRenderer;
    private SpriteRenderer _obstacleRenderer;

    private GameObject _fxZapGem;

    // swap
    private Vector3 _mousePosition = Vector3.zero;
    private Vector3 _deltaPosition = Vector3.zero;
    /// <summary>
    /// Zero means no swap direction has been chosen yet; OnMouseDrag only decides while it is zero,
    /// and ResetSwap clears it.
    /// </summary>
    private Vector3 _swapDirection = Vector3.zero;

    /// <summary>
    /// Allows one swap decision per press: set in OnMouseDown and cleared after SwapDirection
    /// passes the drag threshold.
    /// </summary>
    private bool swaponce = false;

    /// <summary>
    /// Base particle start sizes recorded in Awake, index-aligned with fxParticles.
    /// </summary>
    private List<float> particleSizes = new List<float>();

    /// <summary>
    /// Direction sent with the swap's network message, using the same left, right, top and bottom
    /// naming as the drag mapping.
    /// </summary>
    SWAP_DIRECTION _lastDir;
    #endregion
}
