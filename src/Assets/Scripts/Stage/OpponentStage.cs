/*
 * Runs the opponent's copy of the match-three board on this client. It builds the grid from a
 * start packet and replays the opponent's swaps, clicks, shuffles, power-ups and board syncs as
 * they arrive through OnPacket; when playing against the AI, it picks and performs swaps itself
 * through CheckAI. A swap leads into DestroyMatches, which loops destroy, Drop and Move until no
 * match remains, then applies end-of-turn effects such as obstacles, charge scores and new attack
 * blocks before restarting CheckAI. The counters destroyingItems, droppingItems, flyingItems and
 * matching are shared with items and nodes and gate both the cascade's waits and the return to
 * waiting in Update. Board choices go through the static RNG seeded from a packet's start tick,
 * while camera, think time and hint color order use UnityRandom; in this class, state is written
 * only in SetState and ChangeAIPlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public partial class OpponentStage : SceneSingleton<OpponentStage>
{
    /// <summary>
    /// Shared generator for board decisions, replaced in _GC_GAME_START_NOTI and RunSyncBoard from
    /// the packet's startTick, so the same seed yields the same sequence of shuffles, spawned items
    /// and target picks. Any added or removed draw shifts every later result.
    /// </summary>
    public static IRandom RNG;
    static int randomcount = 0;

    /// <summary>
    /// Returns RNG.Next(size); it draws from the shared seeded generator, so each call consumes one
    /// value of the sequence.
    /// </summary>
    public static int Random(int size)
    {
        int random = RNG.Next(size);
        return random;
    }

    /// <summary>
    /// Same as Random but with a lower bound; it is used as RandomRange(0, list.Count) to pick list
    /// indexes throughout this class.
    /// </summary>
    public static int RandomRange(int min, int max)
    {
        int random = RNG.Next(min, max);
        return random;
    }

    [Header("[ Camera ]")]
    public Camera                           aiCam;

    [Header("[ Board variables ]")]
    public GAME_STATE                       state = GAME_STATE.WAITING_AI_SWAP;
    /// <summary>
    /// Counts the refill passes completed by DestroyMatches over the whole game; it is not reset in
    /// this class.
    /// </summary>
    public int                              dropTime = 0;

    [Header("[ Check ]")]
    public int                              destroyingItems = 0;
    public int                              droppingItems = 0;
    public int                              flyingItems = 0;
    /// <summary>
    /// Number of DestroyMatches coroutines currently running; a cascade started while another runs
    /// raises it, and only the run that finishes with it at 1 does the end-of-turn work.
    /// </summary>
    public int                              matching = 0;
    /// <summary>
    /// Not part of IsMatchEnd; DestroyMatches only sets it back to zero once flying items have
    /// landed.
    /// </summary>
    public int                              attackItems = 0;
    /// <summary>
    /// True when nothing is being destroyed, dropping, flying or matched. Update uses it to leave
    /// DESTROYING_ITEMS, and obstacle attacks received while it is false wait in _obstacleAttacks
    /// until the cascade ends.
    /// </summary>
    public bool                     IsMatchEnd
    {
        get
        {
            if (destroyingItems == 0
                && droppingItems == 0
                && flyingItems == 0
                && matching == 0)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Set when a weed is removed or the board is shuffled; while true, DestroyMatches skips weed
    /// growth at the end of the opponent's turn. The LastCleanWeed setter is the way to clear it
    /// from outside.
    /// </summary>
    bool                            _lastCleanWeed = false;
    public bool                     LastCleanWeed
    {
        set
        {
            _lastCleanWeed = value;
        }
    }

    /// <summary>
    /// Matches a packet's charId against the opponent captured from the start packet; _oppChar is
    /// null until that packet arrives.
    /// </summary>
    bool IsOpponentPlayer(int charId)
    {
        return _oppChar.charId == charId ? true : false;
    }

    /// <summary>
    /// Outstanding attack value on the board. GenerateAttackLayer adds the whole layout value (a
    /// cell holding 2 adds 2), SyncAttackLayer and RestoreAttackLayouts add 1 per block, and
    /// OnHPBlockExplode subtracts 1. ReGenerateHpLayer loads the next layouts once it reaches zero.
    /// </summary>
    int                             _remainATK = 0;
    public int                      RemainATK
    {
        get { return _remainATK; }
    }

    /// <summary>
    /// Damage collected from exploded HP blocks during a cascade; in see-saw play it is scaled by
    /// the combo bonus, sent with the player-state message, then reset to zero.
    /// </summary>
    int                             _sendDamage = 0;
    /// <summary>
    /// Number of matched groups destroyed in the current cascade; DestroyMatches resets it to zero
    /// when it leaves its loop.
    /// </summary>
    int                             _comboCount = 0;
    public int                      ComboCount
    {
        get { return _comboCount; }
        set { _comboCount = value; }
    }

    /// <summary>
    /// Both are set in _GC_GAME_START_NOTI: the character whose userId belongs to the local account
    /// goes to _localChar, every other one to _oppChar.
    /// </summary>
    SproutCharacter                 _oppChar = null;
    SproutCharacter                 _localChar = null;

    /// <summary>
    /// sameColorList holds the same-colored items that RunDestroyRainbow and RunDestroyGem blow up
    /// one by one; each of those runs clears it when done.
    /// </summary>
    [Header("[ Item Lists ]")]
    public List<AItem>              sameColorList = new List<AItem>();

    /// <summary>
    /// Received attacks not yet used, capped at PvPData.Current.zap_max by RecvAttack.
    /// </summary>
    int                             _recvQueuedCount = 0;
    int                             _sendQueuedCount = 0;

    public int                      RecvQueuedCount
    {
        get { return _recvQueuedCount; }
    }

    /// <summary>
    /// Adds received attacks and clamps to zap_max: with a cap of 5, 4 queued plus 3 received gives
    /// 5 and the extra 2 are lost.
    /// </summary>
    public void RecvAttack(int nCount)
    {
        _recvQueuedCount += nCount;
        _recvQueuedCount = Mathf.Min(PvPData.Current.zap_max, _recvQueuedCount);
    }

    /// <summary>
    /// Consumes one queued attack; returns false and changes nothing when none is queued.
    /// </summary>
    public bool UseRecvAttack()
    {
        if (_recvQueuedCount == 0) return false;

        _recvQueuedCount--; return true;
    }
    
    /// <summary>
    /// Setup when the scene singleton initialises: hides the AI camera, subscribes OnPacket to
    /// network packets, records the colors of the level's available gems for the hint searches, and
    /// zeros the animation counters and the HP-block hint throttle.
    /// </summary>
    protected override void OnInit()
    {
        if (aiCam != null)
        {
            aiCam.enabled = false;
        }

        // Paired with the StopListeningPacketEvent call in OnDestroy, which uses the same event
        // name and handler.
        UnityEventManager.StartListeningPacketEvent("OnPacket", OnPacket);

        // usingColors is appended to, not replaced, giving one entry per available gem for each
        // init.
        for (int i = 0; i < PlayManager.AvailableGems.Count; i++)
            usingColors.Add(ItemDef.GetColor(PlayManager.AvailableGems[i]));

        destroyingItems = 0;
        droppingItems = 0;
        flyingItems = 0;
        matching = 0;
        _checkBlockCall = 0;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        UnityEventManager.StopListeningPacketEvent("OnPacket", OnPacket);
    }

    /// <summary>
    /// Returns the board to waiting once every counter in IsMatchEnd is zero while the state is
    /// still DESTROYING_ITEMS; SetState then restarts CheckAI when the AI is playing.
    /// </summary>
    void Update()
    {
        if (state == GAME_STATE.DESTROYING_ITEMS && IsMatchEnd)
        {
            SetState(GAME_STATE.WAITING_AI_SWAP);
        }
    }

    /// <summary>
    /// Single place for state changes; returns true only when the state actually changed. A request
    /// equal to the current state, or any request after GAME_OVER, is refused. The destroy
    /// coroutines rely on this: SetState(DESTROYING_ITEMS) fails while another such coroutine holds
    /// that state, so the second one does nothing.
    /// </summary>
    bool SetState(GAME_STATE oppState)
    {
        if (state == oppState)        return false;
        if (state == GAME_STATE.GAME_OVER)  return false;

        // A request to wait for the AI becomes WAITING_USER_SWAP when no AI is playing, so the
        // board then moves only on incoming packets.
        if (oppState == GAME_STATE.WAITING_AI_SWAP)
        {
            if (PlayManager.WithAI)        state = oppState;
            else                         state = GAME_STATE.WAITING_USER_SWAP;
        }
        else
        {
            state = oppState;
        }
        // CheckAI is started by name so Drop and CheckUserSwap can stop it with StopCoroutine
        // using the same name.
        if (state == GAME_STATE.WAITING_AI_SWAP)
        {
            StartCoroutine("CheckAI");
        }

        return true;
    }

    /// <summary>
    /// Starts the turn loop; with an AI this also starts CheckAI through SetState.
    /// </summary>
    public void StartPlay()
    {
        SetState(GAME_STATE.WAITING_AI_SWAP);
    }

    /// <summary>
    /// Hands a board sitting in WAITING_USER_SWAP over to the AI and starts CheckAI at once; state
    /// is assigned directly, so SetState's redirect to WAITING_USER_SWAP does not apply. Any other
    /// state is left as is.
    /// </summary>
    public void ChangeAIPlay()
    {
        if (state == GAME_STATE.WAITING_USER_SWAP)
        {
            state = GAME_STATE.WAITING_AI_SWAP;
            StartCoroutine("CheckAI");
        }
    }

    /// <summary>
    /// Moves the board to OPENING_POPUP; CheckAI checks the state after its think delay, so a
    /// pending AI move is not performed.
    /// </summary>
    public void StopPlay()
    {
        SetState(GAME_STATE.OPENING_POPUP);
    }

    public float        backgoundOpenY = -1f;
    public float        backgoundclosedY = -1f;
    [Header("[ Background ]")]
    public GameObject   goBackground;

    /// <summary>
    /// LeanTween id of the running camera slide, -1 before the first slide.
    /// </summary>
    int _tweenAiCam = -1;
    /// <summary>
    /// Slides the AI camera to x 0 to show the opponent board or to x -25 to hide it, over 0.2 s.
    /// It does nothing in PvE, without a camera, or while a previous slide is still running, so
    /// rapid calls cannot stack tweens.
    /// </summary>
    public void ToggleCamera()
    {
        if (PlayManager.IsPvE)
            return;

        if (aiCam == null)        return;

        if (LeanTween.isTweening(_tweenAiCam))
            return;

        aiCam.enabled = true;

        // When closing, the flag and background change only once the slide finishes, so
        // IsMinimapOpen stays true during the 0.2 s move; when opening, both change before the
        // slide starts.
        if (UIController.IsMinimapOpen)
        {
            _tweenAiCam = LeanTween.moveX(aiCam.gameObject, -25f, 0.2f).setOnComplete(() =>
            {
                UIController.IsMinimapOpen = false;
                goBackground.SetActive(false);
            }).id;
        }
        else
        {
            goBackground.SetActive(true);
            UIController.IsMinimapOpen = true;

            _tweenAiCam = LeanTween.moveX(aiCam.gameObject, 0f, 0.2f).setOnComplete(() =>
            {
            }).id;
        }
    }

    // Setting Arrays - start for node/item init
    Vector3 _firstNodePosition = Vector3.zero;

    /// <summary>
    /// Top-left cell centre in board-local space: the grid is centred on both axes, then shifted 1
    /// unit down. With 7 columns of 0.96, x is -(6 × 0.96 / 2) = -2.88; with 9 rows, y is 8 × 0.96
    /// / 2 - 1 = 2.84.
    /// </summary>
    Vector3 CalculateFirstNodePosition()
    {
        float xNodeSize = NodeSize();
        float yNodeSize = NodeSize();

        float yOffset = -1.0f;
        Vector3 boardOffset = new Vector3(0f, yOffset, 0f);

        return new Vector3(-(((float)Node.MAX_COL - 1) * xNodeSize / 2), (((float)Node.MAX_ROW - 1) * yNodeSize / 2), 0) + boardOffset;        
    }

    /// <summary>
    /// Cell pitch in world units, used for both axes and for spawn heights above the board.
    /// </summary>
    public float NodeSize()
    {
        return (0.96f);
    }

    /// <summary>
    /// Cell centre for row i and column j: x grows with the column and y falls with the row, so row
    /// 0 is at the top. Continuing the example above, cell (2, 3) sits at x = -2.88 + 3 × 0.96 = 0
    /// and y = 2.84 - 2 × 0.96 = 0.92.
    /// </summary>
    public Vector3 NodeLocalPosition(int i, int j)
    {
        float xNodeSize = NodeSize();
        float yNodeSize = NodeSize();

        // A zero vector marks the cached first position as not yet computed.
        if (_firstNodePosition == Vector3.zero)
        {
            _firstNodePosition = CalculateFirstNodePosition();
        }

        // Position by cell size
        float xPosition = _firstNodePosition.x + ((float)j * xNodeSize);
        float yPosition = _firstNodePosition.y - ((float)i * yNodeSize);

        return new Vector3(xPosition, yPosition, 0);
    }

    /// <summary>
    /// Row-major index into _nodes; on a 7-column board, row 2 column 3 is 2 × 7 + 3 = 17.
    /// </summary>
    public int                              NodeOrder(int i, int j) { return i * Node.MAX_COL + j; }

    /// <summary>
    /// _nodes is filled in NodeOrder order by GenerateBoard, so GetNode(order) and NodeOrder agree.
    /// _nodesOnBottom lists each column's lowest playable node, and _nodesOnFire holds fire nodes
    /// whose items burn in the next DestroyMatches pass.
    /// </summary>
    List<ANode>                             _nodes = new List<ANode>();
    List<ANode>                             _nodesOnBottom = new List<ANode>();
    List<ANode>                             _nodesOnFire = new List<ANode>();
    /// <summary>
    /// Kept current by items through the Add and Remove methods below; rainbows and abilities feed
    /// the AI hint searches and zapped items feed CheckUserSwap.
    /// </summary>
    List<AItem>                             _rainbowItems = new List<AItem>();
    List<AItem>                             _abilities = new List<AItem>();
    List<AItem>                             _zappedItems = new List<AItem>();
    /// <summary>
    /// Neighbours of destroyed items that take collateral damage; filled by AddAdjacentItem and
    /// emptied by DestroyAdjacentItems.
    /// </summary>
    List<AItem>                             _adjacentsItems = new List<AItem>();

    /// <summary>
    /// Obstacles by type; _obstacles holds every obstacle added, the typed ones included, and is
    /// what DestroyMatches walks for storms and insects.
    /// </summary>
    List<Obstacle>                          _obstacleFires = new List<Obstacle>();
    List<Obstacle>                          _obstacleWildWeeds = new List<Obstacle>();
    List<Obstacle>                          _obstaclePoisons = new List<Obstacle>();
    List<Obstacle>                          _obstacles = new List<Obstacle>();

    /// <summary>
    /// Nodes carrying an HP block, added when a block is created; they are the targets for
    /// GetHintByHPBlock, guard obstacles and DestroyATKNodes. RunSyncBoard is where this class
    /// clears the list.
    /// </summary>
    public List<ANode>                      ATKNodes = new List<ANode>();
    /// <summary>
    /// Ability indexes sent by the opponent; GenerateNewItem consumes the oldest one for the next
    /// item it spawns.
    /// </summary>
    List<int>                               _queueAbilities = new List<int>();
    /// <summary>
    /// Power-up attacks aimed at this board by another player, held until GenerateRandomObstacles
    /// applies them while the board is idle.
    /// </summary>
    List<GC_PowerUpAttackNoti>              _obstacleAttacks = new List<GC_PowerUpAttackNoti>();

    /// <summary>
    /// Items making up the current hint; every hint search rebuilds it and leaves the chosen match
    /// in it on success.
    /// </summary>
    public List<AItem>                      hintItems = new List<AItem>();

    /// <summary>
    /// Colors tried by the hint searches, in whatever order the last LocalShuffle left them.
    /// </summary>
    public List<int>                        usingColors = new List<int>();

    /// <summary>
    /// Direct index lookup without a range check; callers must pass a valid order.
    /// </summary>
    public ANode GetNode(int order)
    {
        return _nodes[order];
    }

    /// <summary>
    /// Returns null for coordinates off the board, which the neighbour, hint and scan code relies
    /// on at the edges.
    /// </summary>
    public ANode GetNode(int row, int column)
    {
        if (row < 0 || row >= Node.MAX_ROW || column < 0 || column >= Node.MAX_COL)
            return null;

        return _nodes[row * Node.MAX_COL + column];
    }

    /// <summary>
    /// Walks down the column from row i until it reaches the column's top playable node and returns
    /// that node's item position; if the column runs out first, the result is Vector3.zero.
    /// </summary>
    Vector3 ColumnFirstItemPosition(int i, int j)
    {
        ANode node = GetNode(i, j);

        if (node != null)
        {
            if (node.IsTop)                 return node.itemPosition;
            else                            return ColumnFirstItemPosition(i + 1, j);
        }       
        return Vector3.zero;
    }

    #region Charge
    /// <summary>
    /// Number of gems matched per color since the last SendColorScore.
    /// </summary>
    Dictionary<int, int>            _colorScores = new Dictionary<int, int>();
    /// <summary>
    /// Adds one to the color's counter, creating the entry at 1 the first time.
    /// </summary>
    public void                     AddColorScore(int nColor)
    {
        if (_colorScores.ContainsKey(nColor))
        {
            _colorScores[nColor] = _colorScores[nColor] + 1;
        }
        else
        {
            _colorScores.Add(nColor, 1);
        }
    }

    /// <summary>
    /// Converts each color's count into a charge score with AIPowerUpController and raises an int
    /// event named AI_Charge_ plus the color's data name; colors 1 to 6 are checked. Counters are
    /// set back to zero rather than removed, so a color matched 4 times sends once and is then
    /// skipped until matched again.
    /// </summary>
    void                            SendColorScore()
    {
        for (int j = 1; j < 7; j++)
        {
            if (_colorScores.ContainsKey(j) && _colorScores[j] > 0)
            {
                int nScore = SceneSingleton<AIPowerUpController>.Instance.GetChargeScore(j, _colorScores[j]);
                UnityEventManager.TriggerIntEvent(string.Format("AI_Charge_{0}", Configure.ItemColorToData(j)), nScore);
                _colorScores[j] = 0;
            }
        }
    }

    #endregion

    // Setting Arrays - start for node/item init
   public void GenerateBoard(List<ITEM_TYPE> randomItem)
    {
        // Builds the grid row by row: each cell gets a node instance from the prefab, named by its
        // order, with its tile type from LevelLoader's layer data. randomItem and tileLayerData
        // are both indexed by node order, so each needs at least MAX_ROW × MAX_COL entries.
        for (int i = 0; i < Node.MAX_ROW; i++)
        {
            for (int j = 0; j < Node.MAX_COL; j++)
            {
                int nodeOrder = NodeOrder(i, j);
                GameObject tempGO = Instantiate(Resources.Load(Configure.ANodePrefab()) as GameObject);
                // Passing false keeps the prefab's local transform, so the node is placed relative
                // to the board.
                tempGO.transform.SetParent(gameObject.transform, false);
                tempGO.name = "AiNode " + nodeOrder;
                ANode node = tempGO.GetComponent<ANode>();
                node.board = this;
                node.i = i;
                node.j = j;
                node.order = nodeOrder;
                Vector3 position = NodeLocalPosition(i, j);

                List<TILE_TYPE> tileLayerData = Singleton<LevelLoader>.Instance.tileLayerData;

                node.tile.type = tileLayerData[nodeOrder];
                // The node is added before its layers are built because GenerateAttackLayer and
                // GenerateItemLayer reach it through _nodes[order].
                _nodes.Add(node);

                GenerateAttackLayer(nodeOrder, position);
                GenerateItemLayer(nodeOrder, position, randomItem[nodeOrder]);
            }
        }

        // Top, bottom and neighbour links are computed only after every node exists, since they
        // look across the whole grid.
        GenerateNodeInfo();
    }

    /// <summary>
    /// In each column the first playable node from the top becomes IsTop and the last becomes
    /// IsBottom, skipping NONE and PASS_THROUGH tiles. A column whose rows 0 and 1 are PASS_THROUGH
    /// gets row 2 as its top.
    /// </summary>
    void GenerateNodeInfo()
    {
        for (int col = 0; col < Node.MAX_COL; col++)
        {
            for (int row = 0; row < Node.MAX_ROW; row++)
            {
                int order = NodeOrder(row, col);
                if (_nodes[order].tile.type == TILE_TYPE.NONE ||
                    _nodes[order].tile.type == TILE_TYPE.PASS_THROUGH)
                    continue;

                _nodes[order].IsTop = true;
                break;
            }
        }

        for (int col = 0; col < Node.MAX_COL; col++)
        {
            for (int row = Node.MAX_ROW - 1; row >= 0; row--)
            {
                int order = NodeOrder(row, col);
                if (_nodes[order].tile.type == TILE_TYPE.NONE ||
                    _nodes[order].tile.type == TILE_TYPE.PASS_THROUGH)
                    continue;

                _nodes[order].IsBottom = true;
                _nodesOnBottom.Add(_nodes[order]);
                break;
            }
        }

        // Each node receives its eight surroundings: up, down, left, right, then upper-left,
        // upper-right, lower-left, lower-right; off-board positions arrive as null from GetNode.
        for (int i = 0; i < Node.MAX_ROW; i++)
        {
            for (int j = 0; j < Node.MAX_COL; j++)
            {
                int order = NodeOrder(i, j);
                _nodes[order].SetNeighbor(GetNode(i - 1, j), GetNode(i + 1, j), GetNode(i, j - 1), GetNode(i, j + 1),
                    GetNode(i - 1, j - 1), GetNode(i - 1, j + 1), GetNode(i + 1, j - 1), GetNode(i + 1, j + 1));
            }
        }
    }

    /// <summary>
    /// Adds the HP block for a cell whose layout value is non-zero; cells beyond the end of the
    /// layout list get none. The block is parented to the node and styled by the opponent's current
    /// creature.
    /// </summary>
    void GenerateAttackLayer(int order, Vector3 localPosition)
    {
        if (_oppChar.currentAttackLayouts == null)
            return;

        if (order >= _oppChar.currentAttackLayouts.Count)
            return;

        if (_oppChar.currentAttackLayouts[order] == 0)
            return;

        // The layout value is added whole, so _remainATK can be larger than the number of blocks.
        _remainATK += _oppChar.currentAttackLayouts[order];

        GameObject hpObj = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>(HPData.GetAIPrefab()));
        if(hpObj)
        {
            hpObj.transform.SetParent(_nodes[order].gameObject.transform);
            hpObj.name = "HP";
            hpObj.transform.localPosition = localPosition;
            HPBlock hpBlock = hpObj.GetComponent<HPBlock>();
            hpBlock.SetAttackType(true, (ATTACK_TYPE)_oppChar.CurrentCreatureIndex);
            
            _nodes[order].hp = hpBlock;
            ATKNodes.Add(_nodes[order]);
        }
    }

    /// <summary>
    /// Creates an HP block the same way as GenerateAttackLayer but without consulting the layout,
    /// counting it as 1 attack.
    /// </summary>
    void SyncAttackLayer(int order, Vector3 localPosition)
    {
        _remainATK++;

        GameObject hpObj = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>(HPData.GetAIPrefab()));
        if (hpObj)
        {
            hpObj.transform.SetParent(_nodes[order].gameObject.transform);
            hpObj.name = "HP";
            hpObj.transform.localPosition = localPosition;
            HPBlock hpBlock = hpObj.GetComponent<HPBlock>();
            hpBlock.SetAttackType(true, (ATTACK_TYPE)_oppChar.CurrentCreatureIndex);

            _nodes[order].hp = hpBlock;
            ATKNodes.Add(_nodes[order]);
        }
    }

    /// <summary>
    /// Spawns an item only on nodes that can hold one, and only when a type was given; NONE leaves
    /// the cell empty.
    /// </summary>
    void GenerateItemLayer(int order, Vector3 localPosition, ITEM_TYPE itemData = ITEM_TYPE.NONE)
    {
        if (_nodes[order].CanStoreItem)
        {
            if (itemData == ITEM_TYPE.NONE)
                return;

            _nodes[order].GenerateItem(itemData);
        }
    }

    /// <summary>
    /// Removes ready-made matches from a fresh board: every normal gem in a found match gets a new
    /// color, then the board is rescanned, until a scan finds nothing. Obstacles and special items
    /// inside a match keep their type.
    /// </summary>
    void                                    GenerateNoMatches()
    {
        List<List<AItem>> matches = GetMatches();
        do
        {
            for (int i = 0; i < matches.Count; i++)
            {
                for (int j = 0; j < matches[i].Count; j++)
                {
                    if(matches[i][j] != null && matches[i][j].IsNormalGem())
                        matches[i][j].GenerateColor(matches[i][j].type);
                }
            }
            matches = GetMatches();
        } while (matches.Count > 0);
    }

    /// <summary>
    /// Collects from every node the match groups that have at least matches items; direction is
    /// passed through to the node's FindMatches to limit the search.
    /// </summary>
    public List<List<AItem>>                GetMatches(FIND_DIRECTION direction = FIND_DIRECTION.NONE, int matches = 3)
    {
        List<List<AItem>> combines = new List<List<AItem>>();

        for (int i = 0; i < Node.MAX_ROW; i++)
        {
            for (int j = 0; j < Node.MAX_COL; j++)
            {
                ANode node = GetNode(i, j);
                if (node != null)
                {
                    List<AItem> comind = node.FindMatches(direction, matches);
                    if (comind != null && comind.Count >= matches)                        combines.Add(comind);
                }
            }
        }
        return combines;
    }

    /// <summary>
    /// Lets boulders and seeds sitting on a column's lowest playable node remove themselves; other
    /// items there are left alone.
    /// </summary>
    void                                    DestroyItemsOnBottom()
    {
        for (int i = 0; i < _nodesOnBottom.Count; i++)
        {
            AItem item = _nodesOnBottom[i].item;
            if(item != null)
            {
                if(item.type == ITEM_TYPE.OBSTACLE_BOULDER || item.type == ITEM_TYPE.OBSTACLE_SEED)
                    item.DestroyOnBottom();
            }
        }
    }

    /// <summary>
    /// Burns the items on queued fire nodes and empties the queue, so each queued fire acts once.
    /// </summary>
    void                                    DestroyItemsOnFire()
    {
        for (int i = 0; i < _nodesOnFire.Count; i++)
        {
            AItem item = _nodesOnFire[i].item;
            if (item != null)
                item.DestroyOnFire();
        }
        _nodesOnFire.Clear();
    }

    /// <summary>
    /// Entry point for every cascade: it starts DestroyMatches as a coroutine. A call while another
    /// cascade runs starts a second run, and the matching counter lets only the last run to finish
    /// do the end-of-turn work.
    /// </summary>
    public void                             FindMatches(OnDestroyMatchEnd destroyMatchEnd = null)
    {
        StartCoroutine(DestroyMatches(destroyMatchEnd));
    }

    /// <summary>
    /// Main cascade. Each loop pass destroys every current match (larger groups first, with special
    /// gem picks), then collateral neighbours, bottom boulders and burning items, waits for
    /// destruction, refills with Drop and Move, and repeats; it leaves the loop when a pass
    /// destroys nothing. Afterwards it applies combo damage, waits for flying items and, if it is
    /// the last running cascade, ends the turn.
    /// </summary>
    IEnumerator                             DestroyMatches(OnDestroyMatchEnd destroyMatchEnd = null)
    {
        matching++;

        while (true)
        {
            List<List<AItem>> matchesGroups = GetMatches();
            // Larger groups pick their special gem first; SetSweepCombine and SetRainbowCombine
            // skip a group in which some item already has a next type.
            matchesGroups.Sort((item1, item2) =>
            {
                if (item1.Count == item2.Count) return 0;
                return item1.Count > item2.Count ? -1 : 1;
            });
            for (int j = 0; j < matchesGroups.Count; j++)
            {
                // Special gem choice by group size: a 3-group while more than three groups exist
                // tries a bomb at a row and column crossing; a 4-group while more than four exist
                // tries a bomb and falls back to a sweep; other 4-groups get a sweep; 5 or more
                // get a rainbow. noSpecialGem turns all of this off.
                if (!Singleton<Configure>.Instance.noSpecialGem)
                {
                    if (matchesGroups[j].Count == 3 && matchesGroups.Count > 3)
                    {
                        SetBombCombine(GetMatches(FIND_DIRECTION.ROW));
                    }
                    else if (matchesGroups[j].Count == 4 && matchesGroups.Count > 4)
                    {
                        if (!SetBombCombine(GetMatches(FIND_DIRECTION.ROW)))
                            SetSweepCombine(matchesGroups[j]);
                    }
                    else if (matchesGroups[j].Count == 4)
                    {
                        SetSweepCombine(matchesGroups[j]);
                    }
                    else if (matchesGroups[j].Count >= 5)
                    {
                        SetRainbowCombine(matchesGroups[j]);
                    }
                }

                // destroyed keeps only the last item's DestroyItem result, so the combo counts
                // when the group's final item reports destruction.
                bool destroyed = false;
                for (int i = 0; i < matchesGroups[j].Count; i++)
                {
                    AddAdjacentItem(matchesGroups[j][i]);
                    destroyed = matchesGroups[j][i].DestroyItem();
                }

                if(destroyed)
                    _comboCount++;
            }

            //Destroy Combines..
            DestroyAdjacentItems();
            DestroyItemsOnBottom();
            DestroyItemsOnFire();

            // The destroy calls above raise destroyingItems; zero here means this pass removed
            // nothing and the cascade loop is over.
            if (destroyingItems <= 0)
            {
                Debug.Log("No More GetMatches or Destroy on bottom");
                break;
            }

            while (destroyingItems > 0)
            {
                yield return new WaitForSeconds(0.1f);
            }

            yield return new WaitForEndOfFrame();

            // Drop moves items straight down and spawns new ones; Move then fills cells that can
            // only be reached from the side.
            Drop();

            while (droppingItems > 0)
            {
                yield return new WaitForSeconds(0.1f);
            }

            Move();

            // Waits again for items dropped along Move's paths.
            while (droppingItems > 0)
            {
                yield return new WaitForSeconds(0.1f);
            }

            yield return new WaitForEndOfFrame();

            dropTime++;
        }

        // Combo bonus in see-saw play: 100 damage with 3 combos and a comboBunus of 0.1 becomes
        // (int)(100 × 1.2) = 120; a single combo leaves the damage unchanged.
        if (PlayManager.IsSeeSawPlay && _sendDamage > 0)
        {
            if (_comboCount > 1)
            {
                _sendDamage = (int)(_sendDamage * (1 + (_comboCount - 1) * Singleton<Configure>.Instance.comboBunus));
            }
        }
        _comboCount = 0;

        // Waits for charge-collect animations, each of which holds flyingItems for 1 s.
        while (flyingItems > 0)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (attackItems > 0)
        {
            attackItems = 0;
        }

        yield return new WaitForEndOfFrame();

        // A run that finishes while other cascades are still active only lowers the counter and
        // leaves the end-of-turn work to the last one.
        if (matching > 1)
        {
            matching--;
            yield break;
        }
        matching--;

        // An opponent swap is waiting to be settled: zapped items tick, the state is reported,
        // weeds grow and storms and insects act, once per swap transaction.
        if (SwapTransaction.activeOppTx > 0)
        {
            // With fire on the board, the zapped-item tick is run with findMatch false.
            if (_obstacleFires.Count > 0)
                CheckUserSwap(false, 1);
            else
                CheckUserSwap(true, 1);

            SwapTransaction.activeOppTx--;

            if (PlayManager.IsSeeSawPlay)
            {
                // Sends score, moves minus one (never below 0) and the accumulated damage, then
                // clears the damage.
                NetworkSender.SendPlayerStateAI(_oppChar.CurrentScore, _oppChar.CurrentMoves <= 0 ? 0 : _oppChar.CurrentMoves - 1, _sendDamage);
                _sendDamage = 0;
            }

            // Weeds grow by one cell per turn unless a weed was cleared; _lastCleanWeed is not
            // reset here.
            if (_obstacleWildWeeds.Count > 0 && !_lastCleanWeed)
                GenerateNearWildGrowth();

            yield return new WaitForSeconds(0.1f);

            // Works on a copy so that changes made to _obstacles while storms and insects are
            // handled don't disturb the loop.
            List<Obstacle> obstacles = new List<Obstacle>(_obstacles);
            for (int i = 0; i < obstacles.Count; i++)
            {
                if (obstacles[i].type == ITEM_TYPE.OBSTACLE_STORM)
                    GenerateObstacleStorm();
                else if (obstacles[i].type == ITEM_TYPE.OBSTACLE_BLIGHT_INSECT)
                    GenerateObstacleInsect(obstacles[i].aiItem.node);
            }

            yield return new WaitForSeconds(0.1f);

            // Every fire node is queued to burn its item, then a new cascade starts and this run
            // ends, so burning, refilling and matching all happen before the AI resumes.
            for (int i = 0; i < _obstacleFires.Count; i++)
            {
                _nodesOnFire.Add(_obstacleFires[i].aiNode);
            }

            if (_obstacleFires.Count > 0)
            {
                FindMatches();
                yield break;
            }
        }

        // End of turn without fire: queued obstacle attacks, charge scores, the next AI move and,
        // in single or AI play, refilled HP blocks.
        yield return new WaitForSeconds(0.2f);

        GenerateRandomObstacles();

        SendColorScore();

        if (state == GAME_STATE.WAITING_AI_SWAP)
            StartCoroutine("CheckAI");

        if (PlayManager.IsSinglePlay ||
            PlayManager.WithAI)
            ReGenerateHpLayer();
    }

    /// <summary>
    /// Advances zapped items by nCount swaps. The last zapped item whose IsZeroItem(nCount) is true
    /// is marked, every zapped item then plays its swap tick told whether it is the marked one, and
    /// a marked item stops CheckAI and makes the call return true. Poison on the board first adds
    /// 100 damage-over-time to the opponent's UI.
    /// </summary>
    bool CheckUserSwap(bool findMatch, int nCount)
    {
        if (_obstaclePoisons.Count > 0)
            SceneSingleton<UIController>.Instance.AddOppDotDamage(100);

        AItem                           zapped = null;
        for (int i = 0; i < _zappedItems.Count; i++)
        {
            if (_zappedItems[i].IsZeroItem(nCount))
            {
                zapped = _zappedItems[i];
            }
        }

        for (int i = 0; i < _zappedItems.Count; i++)
        {
            _zappedItems[i].PlayUserSwap(findMatch, nCount, zapped == _zappedItems[i]);
        }

        if (zapped != null)
        {
            StopCoroutine("CheckAI");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Refill after destruction. CheckAI is stopped first so the AI cannot swap into falling items,
    /// and targets are set before new items are generated so new items only fill cells left empty.
    /// </summary>
    void Drop()
    {
        StopCoroutine("CheckAI");

        SetDropTargets();
        GenerateNewItems();

        DropItems();
    }

    /// <summary>
    /// For each column, from the bottom row up, each movable item moves to the lowest empty
    /// storable node it can reach. Going bottom-up means lower items have already settled, so a
    /// stack of items compacts in one sweep.
    /// </summary>
    void SetDropTargets()
    {
        // Traverse through all columns from top to bottom and drop them to node at below
        // This will be simulated through cells that stay alive and cells that do not...
        for (int j = 0; j < Node.MAX_COL; j++)
        {
            for (int i = Node.MAX_ROW - 1; i >= 0; i--)
            {
                // Quit if node does not exist
                ANode curNode = GetNode(i, j);
                if (curNode == null)            continue;

                // Quit if cell does not have a movable item on it
                AItem curItem = curNode.item;
                if (curItem == null || !ItemDef.Movable(curItem))           continue;

                // Drop down
                ANode botNode = curNode.Bottom;
                if (botNode == null)        continue;

                // When the cell below is empty and passable, the search goes on from two rows
                // down, keeping the lowest empty storable node and stopping at a blocking tile or
                // an immovable item. Example: an item at row 2 with rows 3 to 5 empty and an
                // immovable item at row 6 gets target 3, then 4, then 5, the search stops, and the
                // item lands on row 5.
                if (botNode.item == null && botNode.CanGoThrough)
                {
                    curItem.CancelSwap();
                    for (int n = i + 2; n < Node.MAX_ROW; n++)
                    {
                        if (GetNode(n, j) != null)
                        {
                            if (GetNode(n, j).item == null && GetNode(n, j).CanStoreItem)
                                botNode = GetNode(n, j);
                            if (!GetNode(n, j).CanGoThrough)
                                break;
                            if (GetNode(n, j).item != null && !ItemDef.Movable(GetNode(n, j).item))
                                break;
                        }
                    }
                }

                // Ownership moves in both directions: the target takes the item, the item records
                // its new node, and the old node is emptied.
                if (botNode.item == null && botNode.CanStoreItem)
                {
                    botNode.item = curItem;
                    curItem.SetNode(botNode);
                    curNode.item = null;
                }
            }
        }
    }

    /// <summary>
    /// Spawns an item in each empty node that can generate one and places it above the board so
    /// Drop animates it in. generatedRow holds the lowest empty row in the column, which is the
    /// first one met going up.
    /// </summary>
    void GenerateNewItems()
    {
        // Loop through all rows checking for null item on top-most row
        for (int j = 0; j < Node.MAX_COL; j++)
        {
            int generatedRow = -1;
            Vector3 itemDropPosition = Vector3.zero;
            for (int i = Node.MAX_ROW - 1; i >= 0; i--)
            {
                ANode node = GetNode(i, j);
                if (node != null && node.item == null && node.CanGenerateNewItem())
                {
                    if (i > generatedRow)
                    {
                        generatedRow = i;
                    }
                    int nCount = 0;
                    // nCount counts the PASS_THROUGH tiles at the top of the column, so spawns
                    // start above the first real cell rather than above the grid's top row.
                    for (int k = 0; k < Node.MAX_ROW; k++)
                    {
                        ANode uppertNode = GetNode(k, j);
                        if (uppertNode != null && uppertNode.tile != null && uppertNode.tile.type == TILE_TYPE.PASS_THROUGH)
                        {
                            nCount += 1;
                        }
                        else
                            break;
                    }

                    // Every new item in the column is lifted by the same distance: with the lowest
                    // empty row at 3 and no pass-through cells, each starts (3 - 0 + 1) × 0.96 =
                    // 3.84 above its target, which keeps their spacing as they fall.
                    itemDropPosition = node.itemPosition + Vector3.up * (generatedRow - nCount + 1) * NodeSize();
                    GenerateNewItem(node, itemDropPosition);
                }
            }
        }
    }

    /// <summary>
    /// Creates the item for an empty node. A queued opponent ability takes priority (index 1 gives
    /// GEM_ABILITY2, 2 gives GEM_ABILITY3, anything else GEM_ABILITY1); otherwise
    /// AIPowerUpController picks a random type. The new item is then moved to itemPos, the spawn
    /// point the caller chose.
    /// </summary>
    void GenerateNewItem(ANode newNode, Vector3 itemPos)
    {
        if (_queueAbilities.Count > 0)
        {
            ITEM_TYPE ability = ITEM_TYPE.GEM_ABILITY1;
            if (_queueAbilities[0] == 1)
            {
                ability = ITEM_TYPE.GEM_ABILITY2;
            }
            else if (_queueAbilities[0] == 2)
            {
                ability = ITEM_TYPE.GEM_ABILITY3;
            }
            newNode.ChangeAbility(ability);
            _queueAbilities.RemoveAt(0);
        }
        else
        {
            newNode.GenerateItem(SceneSingleton<AIPowerUpController>.Instance.GetRandomItem());
        }

        // In see-saw duels, once the opponent is out of moves a new normal gem may become a
        // time-consumer obstacle; with PVPTimerGemProb 0.15 the draw is compared against 15.
        // Because && short-circuits, the RandomRange draw happens only when the earlier conditions
        // hold, leaving the shared RNG untouched otherwise.
        if (PlayManager.IsSeeSawDuel &&
            _oppChar.CurrentMoves <= 0 && 
            ItemDef.IsNormal(newNode.item.type) && 
            RandomRange(0, 100) < (100 * Singleton<Configure>.Instance.PVPTimerGemProb))
        {
            newNode.ChangeItem(ITEM_TYPE.OBSTACLE_TIME_CONSUMER);
        }

        AItem newItem = newNode.item;
        if (newItem)
            newItem.transform.position = itemPos;
    }

    /// <summary>
    /// Starts the fall of every item, lowest rows first, after SetDropTargets and GenerateNewItems
    /// have assigned their nodes.
    /// </summary>
    void DropItems()
    {
        for (int j = 0; j < Node.MAX_COL; j++)
        {
            for (int i = Node.MAX_ROW - 1; i >= 0; i--)
            {
                ANode curNode = GetNode(i, j);
                if (curNode.item != null)
                {
                    curNode.item.Drop();
                }
            }
        }
    }

    /// <summary>
    /// Finds the first empty storable node, scanning from the bottom row up and left to right, that
    /// has a source node, and returns that source plus, if different, its second source. An empty
    /// list means no sideways fill is possible.
    /// </summary>
    List<ANode>                             GetMoveSourceNode()
    {
        List<ANode> moveSourceNodes = new List<ANode>();
        for (int i = Node.MAX_ROW - 1; i >= 0; i--)
        {
            for (int j = 0; j < Node.MAX_COL; j++)
            {
                ANode curNode = GetNode(i, j);
                if (curNode != null)
                {
                    if (curNode.item == null && curNode.CanStoreItem)
                    {
                        ANode sourceNode = curNode.GetSourceNode(1, true);
                        if (sourceNode != null)
                        {
                            moveSourceNodes.Add(sourceNode);
                            ANode sourceNode2 = curNode.GetSourceNode(2, true);
                            if (sourceNode != sourceNode2) moveSourceNodes.Add(sourceNode2);
                            return moveSourceNodes;
                        }

                    }
                }
            }
        }
        return moveSourceNodes;
    }

    List<ANode>                             _moveNodes = new List<ANode>();
    List<AItem>                             _moveItems = new List<AItem>();

    /// <summary>
    /// Fills empty cells that straight drops cannot reach. Around the source from GetMoveSourceNode
    /// it gathers empty nodes fed by that source, first in the centre column below the source row,
    /// then in the columns to the left, then to the right; each takes the source's item along its
    /// move path. The method then calls itself until GetMoveSourceNode finds nothing, and that
    /// final call starts MoveItems to play the collected drops.
    /// </summary>
    void Move()
    {
        _moveNodes.Clear();
        List<ANode> sourceNodes = GetMoveSourceNode();
        if (sourceNodes.Count == 0)
        {
            StartCoroutine(MoveItems());
            return;
        }

        List<ANode> firstNodes = new List<ANode>();
        List<ANode> centerNodes = new List<ANode>();
        List<ANode> lastNodes = new List<ANode>();

        Stack<ANode> reverseNodes = new Stack<ANode>();

        // With one source, the centre column is the source's own column; with two, it is the
        // column to the right of the first source.
        int column = 0;
        int row = 0; 
        if (sourceNodes.Count == 1)
        {
            column = sourceNodes[0].j;
            row = sourceNodes[0].i;
        }
        else
        {
            column = sourceNodes[0].j + 1;
            row = sourceNodes[0].i;
        }

        //로우위로
        for (int n = Node.MAX_ROW - 1; n > row; n--)
        {
            ANode centerNode = GetNode(n, column);
            if (centerNode.item == null &&  centerNode.CanStoreItem)
            {
                ANode sourceNode = centerNode.GetSourceNode(1, true);
                if (sourceNodes.Contains(sourceNode))
                {
                    centerNode.sourceNode = sourceNode;
                    centerNode.sourcePath = centerNode.GetMovePath(1);
                    firstNodes.Add(centerNode);
                }
            }
        }

        //왼쪽
        for (int j = column - 1; j >= 0; j--)
        {
            for (int i = Node.MAX_ROW - 1; i >= 0; i--)
            {
                ANode curNode = GetNode(i, j);
                if (curNode.item == null &&  curNode.CanStoreItem)
                {
                    ANode sourceNode = curNode.GetSourceNode(1, true);
                    if (sourceNodes.Contains(sourceNode))
                    {
                        curNode.sourceNode = sourceNode;
                        curNode.sourcePath = curNode.GetMovePath(1);
                        // When the scan enters a new column, the last node taken from the previous
                        // column is set aside on a stack and later appended after the others in
                        // reverse order.
                        if (centerNodes.Count > 0)
                        {
                            ANode lastNode = centerNodes[centerNodes.Count - 1];
                            if (lastNode.j != curNode.j)
                            {
                                centerNodes.Remove(lastNode);
                                reverseNodes.Push(lastNode);
                            }
                        }
                        centerNodes.Add(curNode);
                    }
                }
            }
        }

        while (reverseNodes.Count > 0)
        {
            centerNodes.Add(reverseNodes.Pop());
        }

        //오른쪽
        for (int j = column + 1; j < Node.MAX_COL; j++)
        {
            for (int i = Node.MAX_ROW - 1; i >= 0; i--)
            {
                ANode curNode = GetNode(i, j);
                if (curNode.item == null &&  curNode.CanStoreItem)
                {
                    ANode sourceNode = curNode.GetSourceNode(1, true);
                    if (sourceNodes.Contains(sourceNode))
                    {
                        curNode.sourceNode = sourceNode;
                        curNode.sourcePath = curNode.GetMovePath(1);
                        if (lastNodes.Count > 0)
                        {
                            ANode lastNode = lastNodes[lastNodes.Count - 1];
                            if (lastNode.j != curNode.j)
                            {
                                lastNodes.Remove(lastNode);
                                reverseNodes.Push(lastNode);
                            }
                        }
                        lastNodes.Add(curNode);
                    }
                }
            }
        }

        while (reverseNodes.Count > 0)
        {
            lastNodes.Add(reverseNodes.Pop());
        }

        // Processing order is centre column first, then left, then right.
        _moveNodes.AddRange(firstNodes);
        _moveNodes.AddRange(centerNodes);
        _moveNodes.AddRange(lastNodes);

        List<ANode>     generatedNode = new List<ANode>();

        // Sources on a column's top row can be left empty after handing over their item; they are
        // refilled after the moves below.
        List<ANode>     firstGeneratedNode = new List<ANode>();
        for (int n = 0; n < sourceNodes.Count; n++)
        {
            if(sourceNodes[n].IsTop)
                firstGeneratedNode.Add(sourceNodes[n]);
        }

        for (int c = 0; c < _moveNodes.Count; c++)
        {
            ANode emptyNode = _moveNodes[c];
            ANode sourceNode = emptyNode.sourceNode;

            // If an earlier node already emptied this source, the chain goes one step further up:
            // the path grows by the source's own move path and, if that next source is empty too,
            // a new item is spawned one cell above it. With no further source, the node is dropped
            // from this pass.
            if (sourceNode.item == null)
            {
                ANode newSourceNode = sourceNode.GetSourceNode(1, true);
                if (newSourceNode != null)
                {
                    if (newSourceNode != sourceNode)
                    {
                        emptyNode.AddSourcePath(sourceNode.GetMovePath(1));
                        sourceNode = newSourceNode;
                    }

                    if (newSourceNode.item == null)
                    {
                        Vector3 itemDropPosition = newSourceNode.itemPosition + Vector3.up * NodeSize();

                        GenerateNewItem(newSourceNode, itemDropPosition);
                    }
                }
                else if (newSourceNode == null)
                {
                    generatedNode.Add(emptyNode);
                    continue;
                }
            }

            // The item changes owner, and its drop path is the node's accumulated source path.
            emptyNode.item = sourceNode.item;
            sourceNode.item.SetNode(emptyNode);
            sourceNode.item = null;

            emptyNode.item.dropPath = emptyNode.GetSourcePath();
        }

        // Top-row sources left empty get a fresh item falling from one cell above along a
        // two-point path.
        for (int i = 0; i < firstGeneratedNode.Count; i++)
        {
            if (firstGeneratedNode[i].item == null)
            {
                Vector3 itemDropPosition = firstGeneratedNode[i].itemPosition + Vector3.up * NodeSize();
                GenerateNewItem(firstGeneratedNode[i], itemDropPosition);
                firstGeneratedNode[i].item.dropPath = new List<Vector3>()
                {
                    itemDropPosition, firstGeneratedNode[i].itemPosition
                };
                _moveNodes.Add(firstGeneratedNode[i]);
            }
        }

        // Nodes that found no item are removed so their empty items are not queued.
        for (int i = 0; i < generatedNode.Count; i++)
        {
            _moveNodes.Remove(generatedNode[i]);
        }

        List<AItem>     ditems = new List<AItem>();
        for (int i = 0; i < _moveNodes.Count; i++)
        {
            ditems.Add(_moveNodes[i].item);
        }
        
        for(int i=0; i < ditems.Count; i++)
        {
            _moveItems.Add(ditems[i]);
        }
        
        // Repeats until GetMoveSourceNode returns an empty list, which ends in MoveItems.
        Move();
    }

    /// <summary>
    /// Plays the queued sideways drops lowest row first (row numbers grow down the screen),
    /// starting one every dropTime / 3 seconds; with a dropTime of 0.3 they start 0.1 s apart. The
    /// list is cleared after the last drop starts.
    /// </summary>
    IEnumerator MoveItems()
    {
        if (_moveItems.Count > 0)
        {
            // 리스트를 정렬해 아래에서부터 `Drop`을 순차적으로 호출합니다.
            _moveItems.Sort((item1, item2) =>
            {
                if (item1.node.i == item2.node.i) return 0;
                return item1.node.i > item2.node.i ? -1 : 1;
            });

            for(int g=0; g < _moveItems.Count; g++)
            {
                _moveItems[g].Drop();
                yield return new WaitForSeconds(Singleton<Configure>.Instance.dropTime / 3f);
            }
         
            _moveItems.Clear();
        }
    }

    /// <summary>
    /// Breaks the item at the given cell when the opponent uses a single breaker; off-board
    /// coordinates are ignored.
    /// </summary>
    public void                             OnSingleBreak(int i, int j)
    {
        ANode node = GetNode(i, j);
        if (node != null)
        {
            node.item.SingleBreakerDestroy();
        }
    }

    /// <summary>
    /// Brings in the next creature's HP blocks once all attack is used up: it loads the next
    /// layouts, advances the creature controller and builds blocks for every cell from the new
    /// layouts. Nothing happens after game over, while the opponent has no moves left, or while
    /// attack remains.
    /// </summary>
    public void                             ReGenerateHpLayer()
    {
        if (state == GAME_STATE.GAME_OVER)
            return;

        if (_oppChar.CurrentMoves <= 0)
            return;

        if (_remainATK <= 0)
        {
            _remainATK = 0;

            // introduce another new creature...
            _oppChar.SetNextAttackLayouts();
            CreatureController.NextOpp(_oppChar);
            for (int i = 0; i < Node.MAX_ROW; i++)
            {
                for (int j = 0; j < Node.MAX_COL; j++)
                {
                    int order = NodeOrder(i, j);
                    Vector3 localPosition = NodeLocalPosition(i, j);
                    GenerateAttackLayer(order, localPosition);

                    if (_nodes[order].hp != null)
                        _nodes[order].hp.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// An exploded HP block lowers remaining attack by one and adds the opponent's attack scaled by
    /// the play stage's time multiplier: an attack of 50 with a multiplier of 1.5 adds 75,
    /// truncated toward zero.
    /// </summary>
    public void                             OnHPBlockExplode()
    {
        _remainATK--;

        int nValue = _oppChar.CurrentAttack;
        int nDamage = (int)(nValue * SceneSingleton<PlayStage>.Instance._timeMultiplier);
        _sendDamage += nDamage;
    }

    void OnAIPowerupCharged()
    {
    }

    /// <summary>
    /// Poison on the board deals 100 damage-over-time to the opponent on each call.
    /// </summary>
    void OnUserSwap(int nCount)
    {
        if (_obstaclePoisons.Count > 0)
            SceneSingleton<UIController>.Instance.AddOppDotDamage(100);
    }

    /// <summary>
    /// Routes each network packet by protocol id to its handler; request-type ids and ids not
    /// listed are ignored.
    /// </summary>
    void OnPacket(SCPacket packet)
    {
        switch ((GCProtocol)packet.proto)
        {
            case GCProtocol.GC_GAME_START_NOTI:
                _GC_GAME_START_NOTI(packet);
                break;
            case GCProtocol.GC_PLAYER_STATE_NOTI:
                _GC_PLAYER_STATE_NOTI(packet);
                break;
            case GCProtocol.GC_PLAYER_SWAP_NOTI:
                _GC_PLAYER_SWAP_NOTI(packet);
                break;
            case GCProtocol.GC_PLAYER_CLICK_NOTI:
                _GC_PLAYER_CLICK_NOTI(packet);
                break;
            case GCProtocol.GC_SHUFFLE_BOARD_NOTI:
                _GC_SHUFFLE_BOARD_NOTI(packet);
                break;
            case GCProtocol.GC_BREAK_SINGLE_ITEM_NOTI:
                _GC_BREAK_SINGLE_ITEM_NOTI(packet);
                break;
            case GCProtocol.GC_CREATE_ABILITY_NOTI:
                _GC_CREATE_ABILITY_NOTI(packet);
                break;
            case GCProtocol.GC_POWERUP_ATTACK_NOTI:
                _GC_POWERUP_ATTACK_NOTI(packet);
                break;
            case GCProtocol.GC_CREATURE_KILL_NOTI:
                _GC_CREATURE_KILL_NOTI(packet);
                break;
            case GCProtocol.GC_SYNC_BOARD_NOTI:
                _GC_SYNC_BOARD_NOTI(packet);
                break;
            case GCProtocol.GC_PLAYER_WIN_NOTI:
                _GC_PLAYER_WIN_NOTI(packet);
                break;
            case GCProtocol.CG_SYNC_BOARD_REQ:
                break;
            case GCProtocol.CG_PLAYER_WIN_REQ:
                break;
        }
    }

    /// <summary>
    /// Game start: seeds RNG from startTick, splits the characters into local and opponent, then
    /// builds the board. _oppChar must be set before GenerateBoard because the attack layer reads
    /// its layouts, and GenerateNoMatches runs last so the opening board has no ready matches.
    /// </summary>
    void _GC_GAME_START_NOTI(SCPacket pkt)
    {
        GC_StartGameNoti rPkt = pkt as GC_StartGameNoti;

        RNG = RandomUtil.CreateRNG(rPkt.startTick);

        for (ushort i = 0; i < rPkt.chars.Count; i++)
        {
            if (AccountManager.IsLocalPlayer(rPkt.chars[i].userId))
            {
                _localChar = rPkt.chars[i];
            }
            else
            {
                _oppChar = rPkt.chars[i];
            }
        }

        SceneSingleton<AIPowerUpController>.Instance.Init(_oppChar.userCreatures);
        SetState(GAME_STATE.PREPARING_LEVEL);

        GenerateBoard(rPkt.boardItems);
        GenerateNoMatches();
    }

    /// <summary>
    /// Applies the opponent's reported score and damage while the game is running, triggers the
    /// creature attack and, 0.8 s later through Invoke, the local damage reaction. In see-saw duels
    /// it also sets the moves, removes all attack blocks once they run out, and checks whether the
    /// opponent has now won.
    /// </summary>
    void _GC_PLAYER_STATE_NOTI(SCPacket pkt)
    {
        GC_PlayerStateNoti rPkt = pkt as GC_PlayerStateNoti;

        if (state == GAME_STATE.GAME_OVER)
            return;

        if (IsOpponentPlayer(rPkt.charId))
        {
            _oppChar.CurrentScore = rPkt.nScore;
            _oppChar.AddPoint(rPkt.nDamage);
            if(rPkt.nDamage > 0)
                SceneSingleton<UIController>.Instance.UpdateOppPoint(rPkt.nScore, rPkt.nDamage);
            CreatureController.Instance.OnOppAttack();

            Invoke("OnCreatureDamaged", 0.8f);

            if (PlayManager.IsSeeSawDuel)
            {
                _oppChar.CurrentMoves = rPkt.nMoves;
                SceneSingleton<UIController>.Instance.UpdateMoves();

                if (_oppChar.CurrentMoves <= 0)
                {
                    DestroyAllATKs();
                }
            }

            if (IsLevelCompleted())
            {
                StartCoroutine("RunSendOppWin");
            }
        }
    }

    /// <summary>
    /// Replays the opponent's swap on this board; packets about other characters are ignored. The
    /// click, shuffle, single-break and ability handlers below use the same filter.
    /// </summary>
    void _GC_PLAYER_SWAP_NOTI(SCPacket pkt)
    {
        GC_PlayerSwapNoti rPkt = pkt as GC_PlayerSwapNoti;
        if (IsOpponentPlayer(rPkt.charId))
        {
            OtherPlayerSwap(rPkt.i, rPkt.j, rPkt.dir);
        }
    }

    void _GC_PLAYER_CLICK_NOTI(SCPacket pkt)
    {
        GC_PlayerClickNoti rPkt = pkt as GC_PlayerClickNoti;
        if (IsOpponentPlayer(rPkt.charId))
        {
            OtherPlayerClick(rPkt.i, rPkt.j);
        }
    }

    /// <summary>
    /// The shuffle runs with noMatches true, so it also ticks zapped items once before any cascade.
    /// </summary>
    void _GC_SHUFFLE_BOARD_NOTI(SCPacket pkt)
    {
        GC_ShuffleBoardNoti rPkt = pkt as GC_ShuffleBoardNoti;

        if (IsOpponentPlayer(rPkt.charId))
        {
            StartCoroutine(RunNoMatches(true));
        }
    }

    void _GC_BREAK_SINGLE_ITEM_NOTI(SCPacket pkt)
    {
        GC_BreakSingleItemNoti rPkt = pkt as GC_BreakSingleItemNoti;

        if (IsOpponentPlayer(rPkt.charId))
        {
            OnSingleBreak(rPkt.i, rPkt.j);
        }
    }

    /// <summary>
    /// Queues the ability index; GenerateNewItem turns it into the next spawned item.
    /// </summary>
    void _GC_CREATE_ABILITY_NOTI(SCPacket pkt)
    {
        GC_CreateAbilityNoti rPkt = pkt as GC_CreateAbilityNoti;

        if (IsOpponentPlayer(rPkt.charId))
        {
            _queueAbilities.Add((int)rPkt.index);
        }
    }

    /// <summary>
    /// Power-ups used by the opponent act on this board at once, each code mapping to the call
    /// beside it. Power-ups from any other player are queued and applied right away only if no
    /// cascade is running, otherwise at the end of the current one.
    /// </summary>
    void _GC_POWERUP_ATTACK_NOTI(SCPacket pkt)
    {
        GC_PowerUpAttackNoti rPkt = pkt as GC_PowerUpAttackNoti;

        if (IsOpponentPlayer(rPkt.charId))
        {
            switch (rPkt.nPowerUp)
            {
                case 102:       ShuffleBoard();                                         break;
                case 103:       CheckUserSwap(true, 3);                                 break;
                case 124:       GenerateColorBomb(rPkt.nColor, rPkt.nValue);                            break;
                case 118:       GenerateColorSweep(rPkt.nColor, rPkt.nValue);                           break;
                case 135:       GenerateRainbow(rPkt.nColor, rPkt.nValue);                                          break;
                case 108:       GenerateRandomGems(1, rPkt.nColor, rPkt.nValue);                break;
                case 109:       GenerateRandomGems(2, rPkt.nColor, rPkt.nValue);                break;
                case 110:       GenerateRandomGems(3, rPkt.nColor, rPkt.nValue);                break;
                case 111:       GenerateRandomGems(4, rPkt.nColor, rPkt.nValue);                break;
                case 112:       GenerateRandomGems(5, rPkt.nColor, rPkt.nValue);                break;
                case 113:       GenerateRandomGems(6, rPkt.nColor, rPkt.nValue);                break;
                case 101:       DestroyATKNodes();                                              break;
                case 106:       DestroyCleanse();                                               break;
                case 119:       DestroyColorGem(1, rPkt.nValue);                                     break;
                case 120:       DestroyColorGem(2, rPkt.nValue);                                     break;
                case 121:       DestroyColorGem(3, rPkt.nValue);                                     break;
                case 122:       DestroyColorGem(4, rPkt.nValue);                                     break;
                case 123:       DestroyColorGem(5, rPkt.nValue);                                     break;
                case 125:       DestroyColorGem(6, rPkt.nValue);                                     break;
                case 134:       RestoreAttackLayouts(rPkt.nColor, rPkt.nValue);                         break;
            }
        }
        else
        {
            _obstacleAttacks.Add(rPkt);
            if(IsMatchEnd)
                GenerateRandomObstacles();
        }
    }

    void _GC_CREATURE_KILL_NOTI(SCPacket pkt)
    {
    }

    /// <summary>
    /// The sync is deferred through RunSyncBoard until the board waits for the user.
    /// </summary>
    void _GC_SYNC_BOARD_NOTI(SCPacket pkt)
    {
        GC_SyncBoardNoti rPkt = pkt as GC_SyncBoardNoti;

        StartCoroutine(RunSyncBoard(rPkt));
    }

    /// <summary>
    /// Waits frame by frame until the state is WAITING_USER_SWAP, then, for the opponent's packet
    /// only, reseeds RNG, replaces every node's item from the packet, removes all HP blocks and
    /// zeroes attack; ReGenerateHpLayer then builds fresh blocks from the next layouts. The
    /// packet's item list is read by node order and needs one entry per node.
    /// </summary>
    IEnumerator RunSyncBoard(GC_SyncBoardNoti rPkt)
    {
        while (state != GAME_STATE.WAITING_USER_SWAP)
        {
            yield return new WaitForEndOfFrame();
        }
        if (IsOpponentPlayer(rPkt.charId))
        {
            Debug.Log("GC_SyncBoardNoti-" + rPkt.startTick);
            RNG = RandomUtil.CreateRNG(rPkt.startTick);

            for (int i = 0; i < _nodes.Count; i++)
            {
                _nodes[i].ChangeItem(rPkt.items[i]);
                if(_nodes[i].hp != null)
                {
                    GameObject.Destroy(_nodes[i].hp.gameObject);
                    _nodes[i].hp = null;
                }
            }
            ATKNodes.Clear();
            _remainATK = 0;
            ReGenerateHpLayer();
        }
    }

    /// <summary>
    /// A win from either player ends this board: GAME_OVER blocks later state changes, and
    /// ClearBoard releases the pieces.
    /// </summary>
    void _GC_PLAYER_WIN_NOTI(SCPacket pkt)
    {
        SetState(GAME_STATE.GAME_OVER);
        ClearBoard();
    }

    /// <summary>
    /// Releases node obstacles, items and item obstacles and clears the obstacle references; the
    /// nodes and HP blocks stay.
    /// </summary>
    public void                             ClearBoard()
    {
        for (int i = 0; i < _nodes.Count; i++)
        {
            if(_nodes[i].obstacle != null)
            {
                _nodes[i].obstacle.Release();
                _nodes[i].obstacle = null;
            }

            AItem item = _nodes[i].item;
            if (item != null)
            {
                item.ReleaseItem();
                if (item.obstacle != null)
                {
                    item.obstacle.Release();
                    item.obstacle = null;
                }
            }
        }
    }

    /// <summary>
    /// Marks a bomb where a row match crosses a column match of three or more: the first row-match
    /// item that also lies in such a column and isn't set to become a rainbow gets the bomb of its
    /// color as its next type. Every branch below sets that same bomb, so the shape checks only
    /// change which return is taken. Returns false when no crossing exists.
    /// </summary>
    public bool                             SetBombCombine(List<List<AItem>> rowCombines)
    {       
        if (rowCombines.Count == 0)
            return false;

        for (int j = 0; j < rowCombines.Count; j++)
        {
            List<AItem> combine = rowCombines[j];
            for (int i = 0; i < combine.Count; i++)
            {
                AItem item = combine[i];
                if (item != null && item.node != null)
                {
                    List<AItem> columnCombine = item.node.FindMatches(FIND_DIRECTION.COLUMN, 3);
                    if (columnCombine.Count > 2 && item.next != ITEM_TYPE.GEM_RAINBOW)
                    {
                        ANode topNode = item.node.Top;
                        ANode bottomNode = item.node.Bottom;
                        if (topNode != null && bottomNode != null)
                        {
                            if (topNode.item != null && bottomNode.item != null &&
                                columnCombine.Contains(topNode.item) && columnCombine.Contains(bottomNode.item))
                            {
                                item.next = ItemDef.GetBombGem(item.color); return true;
                            }
                            ANode topTopNode = topNode.Top;
                            ANode bottomBottomNode = bottomNode.Bottom;

                            if (topTopNode != null && topNode.item != null && topTopNode.item != null &&
                                columnCombine.Contains(topNode.item) && columnCombine.Contains(topTopNode.item))
                            {
                                ANode leftNode = item.node.Left;
                                ANode rightNode = item.node.Right;
                                if (leftNode != null && rightNode != null &&
                                leftNode.item != null && rightNode.item != null && combine.Contains(leftNode.item) && combine.Contains(rightNode.item))
                                {
                                    item.next = ItemDef.GetBombGem(item.color); return true;
                                }
                            }
                            if (bottomBottomNode != null && bottomNode.item != null && bottomBottomNode.item != null &&
                                columnCombine.Contains(bottomNode.item) && columnCombine.Contains(bottomBottomNode.item))
                            {
                                ANode leftNode = item.node.Left;
                                ANode rightNode = item.node.Right;
                                if (leftNode != null && rightNode != null &&
                                leftNode.item != null && rightNode.item != null && combine.Contains(leftNode.item) && combine.Contains(rightNode.item))
                                {
                                    item.next = ItemDef.GetBombGem(item.color); return true;
                                }
                            }

                        }
                        item.next = ItemDef.GetBombGem(item.color);
                        return true;
                    }
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Picks the sweep gem for a 4-group unless an item in it already has a next type. The target
    /// is the most recently dropped item, the first one on a tie. It is compared with the first
    /// other item in list order: node orders 1 apart are side by side, giving a column gem; any
    /// other gap, such as MAX_COL for stacked items, gives a row gem.
    /// </summary>
    public void                             SetSweepCombine(List<AItem> combine)
    {
        bool found = false;

        for (int i = 0; i < combine.Count; i++)
        {
            if (combine[i].next != ITEM_TYPE.NONE)
            {
                found = true;
                break;
            }
        }

        if (!found)
        {
            AItem itemTarget = null;
            for (int i = 0; i < combine.Count; i++)
            {
                if (itemTarget == null)
                {
                    itemTarget = combine[i];
                }
                else
                {
                    //가장 최근에 드랍한 대상에 폭격 발생...
                    if (combine[i].lastDropTime > itemTarget.lastDropTime)
                    {
                        itemTarget = combine[i];
                    }
                }
            }

            for (int i = 0; i < combine.Count; i++)
            {
                if (itemTarget != combine[i])
                {
                    if (Mathf.Abs(itemTarget.node.order - combine[i].node.order) == 1)
                    {
                        itemTarget.next = ItemDef.GetColGem(itemTarget.color);
                    }
                    else
                    {
                        itemTarget.next = ItemDef.GetRowGem(itemTarget.color);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Picks the rainbow for a group of five or more after sorting by node order, unless an item
    /// already has a next type. The target is the lowest order. If its right neighbour is in the
    /// group, the third item gets the rainbow (orders 3 to 7 put it on order 5); if its lower
    /// neighbour is in the group, the target itself gets it.
    /// </summary>
    public void                             SetRainbowCombine(List<AItem> combine)
    {
        combine.Sort((item1, item2) =>
        {
            if (item1.node.order == item2.node.order) return 0;
            return item1.node.order > item2.node.order ? 1 : -1;
        });

        bool found = false;

        for (int i = 0; i < combine.Count; i++)
        {
            if (combine[i].next != ITEM_TYPE.NONE)
            {
                found = true;
                break;
            }
        }

        if (!found)
        {
            AItem itemTarget = null;
            for (int i = 0; i < combine.Count; i++)
            {
                if (itemTarget == null)
                {
                    itemTarget = combine[i];
                }
                else
                {
                    if (combine[i].node.order < itemTarget.node.order)
                    {
                        itemTarget = combine[i];
                    }
                }
            }

            for (int i = 0; i < combine.Count; i++)
            {
                if (itemTarget.node.Right && combine[i].node.order == itemTarget.node.Right.order)
                {
                    combine[2].next = ITEM_TYPE.GEM_RAINBOW;
                    break;
                }
                else if (itemTarget.node.Bottom && combine[i].node.order == itemTarget.node.Bottom.order)
                {
                    itemTarget.next = ITEM_TYPE.GEM_RAINBOW;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Every obstacle goes into _obstacles; fire, wild weed and poison are also listed by type for
    /// the turn-end and swap effects.
    /// </summary>
    public void                             AddObstacle(Obstacle obs)
    {
        if(obs.type == ITEM_TYPE.OBSTACLE_FIRE)
        {
            _obstacleFires.Add(obs);
        }
        else if(obs.type == ITEM_TYPE.OBSTACLE_WILDWEED)
        {
            _obstacleWildWeeds.Add(obs);
        }
        else if (obs.type == ITEM_TYPE.OBSTACLE_POISON)
        {
            _obstaclePoisons.Add(obs);
        }

        _obstacles.Add(obs);
    }

    /// <summary>
    /// Mirror of AddObstacle; removing a weed also sets _lastCleanWeed, which stops weed growth at
    /// the next turn end.
    /// </summary>
    public void                             RemoveObstacle(Obstacle obs)
    {
        if (obs.type == ITEM_TYPE.OBSTACLE_FIRE)
        {
            _obstacleFires.Remove(obs);
        }
        else if (obs.type == ITEM_TYPE.OBSTACLE_WILDWEED)
        {
            _lastCleanWeed = true;
            _obstacleWildWeeds.Remove(obs);
        }
        else if (obs.type == ITEM_TYPE.OBSTACLE_POISON)
        {
            _obstaclePoisons.Remove(obs);
        }

        _obstacles.Remove(obs);
    }


    /// <summary>
    /// Tracked for GetHintByRainbow.
    /// </summary>
    public void                             AddRainBow(AItem item)
    {
        _rainbowItems.Add(item);
    }

    public void                             RemoveRainBow(AItem item)
    {
        _rainbowItems.Remove(item);
    }

    /// <summary>
    /// Tracked for GetHintByAbility.
    /// </summary>
    public void                             AddAbility(AItem item)
    {
        _abilities.Add(item);
    }

    public void                             RemoveAbility(AItem item)
    {
        _abilities.Remove(item);
    }

    /// <summary>
    /// Tracked for CheckUserSwap's zapped-item ticks.
    /// </summary>
    public void                             AddZap(AItem item)
    {
        _zappedItems.Add(item);
    }

    public void                             RemoveZap(AItem item)
    {
        _zappedItems.Remove(item);
    }

    /// <summary>
    /// Spreads weed by one cell: collects the four neighbours of every weed, shuffles them with the
    /// shared RNG and turns the first free item into weed. Empty cells, obstacles, items or nodes
    /// already carrying an obstacle, and abilities are skipped, so nothing grows when every
    /// neighbour is taken.
    /// </summary>
    public void                             GenerateNearWildGrowth()
    {
        if (_obstacleWildWeeds.Count == 0)
            return;

        List<AItem> items = new List<AItem>();
        for (int n = 0; n < _obstacleWildWeeds.Count; n++)
        {
            items.AddRange(_obstacleWildWeeds[n].aiItem.node.ItemAround4);
        }

        Shuffle(items);

        for(int i=0; i < items.Count; i++)
        {
            if (items[i] == null || ItemDef.IsObstacle(items[i].type) || items[i].node.obstacle != null
                || items[i].obstacle != null || ItemDef.IsAbility(items[i]))
                continue;

            items[i].node.ChangeToObstacle(ITEM_TYPE.OBSTACLE_WILDWEED, 0); break;
        }
    }

    /// <summary>
    /// Puts HP blocks back, in the given color, on up to nCount layout cells that currently lack
    /// one, picked by seeded shuffle; each restored block adds 1 attack. With 5 free cells, nCount
    /// 3 restores 3 and nCount 7 restores 5.
    /// </summary>
    void RestoreAttackLayouts(int nItemColor, int nCount)
    {
        if (_oppChar.currentAttackLayouts == null)
            return;

        // extract attack layouts which does not have hp block
        List<int> NonATKNodes = new List<int>();
        for (int i = 0; i < _oppChar.currentAttackLayouts.Count; i++)
        {
            if(_oppChar.currentAttackLayouts[i] != 0 &&
                GetNode(i).hp == null)
                NonATKNodes.Add(i);
        }

        Shuffle(NonATKNodes);

        for (int n = 0; n < nCount; n++)
        {
            if (n >= NonATKNodes.Count)
                break;

            _remainATK++;

            _nodes[NonATKNodes[n]].AddHP(nItemColor, HP_TYPE.HP_1);
        }
    }

    /// <summary>
    /// Applies every queued obstacle attack by its power-up code and empties the queue; codes not
    /// listed are discarded with it.
    /// </summary>
    public void                             GenerateRandomObstacles()
    {
        for (int n = 0; n < _obstacleAttacks.Count; n++)
        {
            if (_obstacleAttacks[n].nPowerUp == 104)
                StartCoroutine(RunGenerateObstacles(ITEM_TYPE.OBSTACLE_WILDWEED, _obstacleAttacks[n].nColor, _obstacleAttacks[n].nValue));
            else if(_obstacleAttacks[n].nPowerUp == 117)
                RestoreZappedGems();
            else if (_obstacleAttacks[n].nPowerUp == 127)
                StartCoroutine(RunGenerateObstacles(ITEM_TYPE.OBSTACLE_FIRE, _obstacleAttacks[n].nColor, _obstacleAttacks[n].nValue));
            else if (_obstacleAttacks[n].nPowerUp == 128)
                StartCoroutine(RunGenerateObstacles(ITEM_TYPE.OBSTACLE_GUARD, _obstacleAttacks[n].nColor, _obstacleAttacks[n].nValue));
            else if (_obstacleAttacks[n].nPowerUp == 129)
                StartCoroutine(RunGenerateObstacles(ITEM_TYPE.OBSTACLE_CLOUD, _obstacleAttacks[n].nColor, _obstacleAttacks[n].nValue));
            else if (_obstacleAttacks[n].nPowerUp == 130)
                StartCoroutine(RunGenerateObstacles(ITEM_TYPE.OBSTACLE_BOULDER, _obstacleAttacks[n].nColor, _obstacleAttacks[n].nValue));
            else if (_obstacleAttacks[n].nPowerUp == 131)
                StartCoroutine(RunGenerateObstacles(ITEM_TYPE.OBSTACLE_FREEZE1, _obstacleAttacks[n].nColor, _obstacleAttacks[n].nValue));
            else if (_obstacleAttacks[n].nPowerUp == 132)
                StartCoroutine(RunGenerateObstacles(ITEM_TYPE.OBSTACLE_STORM, _obstacleAttacks[n].nColor, _obstacleAttacks[n].nValue));
            else if (_obstacleAttacks[n].nPowerUp == 133)
                StartCoroutine(RunGenerateObstacles(ITEM_TYPE.OBSTACLE_ZAP, _obstacleAttacks[n].nColor, _obstacleAttacks[n].nValue));
            else if (_obstacleAttacks[n].nPowerUp == 138)
                StartCoroutine(RunGenerateObstacles(ITEM_TYPE.OBSTACLE_POISON, _obstacleAttacks[n].nColor, _obstacleAttacks[n].nValue));
            else if (_obstacleAttacks[n].nPowerUp == 139)
                StartCoroutine(RunGenerateObstacles(ITEM_TYPE.OBSTACLE_VOID, _obstacleAttacks[n].nColor, _obstacleAttacks[n].nValue));
            else if (_obstacleAttacks[n].nPowerUp == 140)
                StartCoroutine(RunGenerateObstacles(ITEM_TYPE.OBSTACLE_CAGE1, _obstacleAttacks[n].nColor, _obstacleAttacks[n].nValue));
            else if (_obstacleAttacks[n].nPowerUp == 143)
                StartCoroutine(RunGenerateObstacles(ITEM_TYPE.OBSTACLE_MUSHROOM1, _obstacleAttacks[n].nColor, _obstacleAttacks[n].nValue));
            else if (_obstacleAttacks[n].nPowerUp == 144)
                StartCoroutine(RunGenerateObstacles(ITEM_TYPE.OBSTACLE_SEED, _obstacleAttacks[n].nColor, _obstacleAttacks[n].nValue));
        }

        _obstacleAttacks.Clear();
    }

    /// <summary>
    /// Shows the opponent board if it is hidden, waits for the camera, turns the chosen gems into
    /// the obstacle, waits 0.8 s, and hides the board again only if this call opened it. Boulders
    /// go on gems from node orders 0 to 7, guards on gems over HP blocks, and everything else on
    /// random free normal gems; zap marks gems as zapped instead.
    /// </summary>
    IEnumerator RunGenerateObstacles(ITEM_TYPE item, int nPowerColor, int nCount)
    {
        bool isAiZoomed = false;
        if (UIController.IsMinimapOpen)
        {
            isAiZoomed = true;
            yield return new WaitForEndOfFrame();
        }
        else
        {
            ToggleCamera();
            yield return new WaitForSeconds(0.2f);
        }
        
        List<AItem>     items = GetRandomNormalGems(RandomRange(1, 2));

        if(item == ITEM_TYPE.OBSTACLE_BOULDER)
        {
            items = GetTopNormalGems(nCount);
        }
        else if (item == ITEM_TYPE.OBSTACLE_GUARD)
        {
            items = GetATKNormalGems(nCount);
        }
        else
        {
            items = GetRandomNormalGems(nCount);
        }

        for (int n=0; n < items.Count; n++)
        {
            if (item == ITEM_TYPE.OBSTACLE_ZAP)
            {
                items[n].node.ChangeZappedGem();
            }
            else
            {
                items[n].node.ChangeToObstacle(item, nPowerColor);
            }
        }
        
        yield return new WaitForSeconds(0.8f);

        if (!isAiZoomed)
            ToggleCamera();
    }

    /// <summary>
    /// Zaps one random free normal gem; nothing happens if there is none.
    /// </summary>
    void GenerateObstacleStorm()
    {
        List<AItem> items = GetRandomNormalGems(1);
        if(items.Count > 0)
        {
            int targetIndex = RandomRange(0, items.Count);
            items[targetIndex].node.ChangeZappedGem();
        }
    }

    /// <summary>
    /// Moves a blight insect to the nearest node above that holds an item; an insect already on a
    /// top node sends a player-win message instead. It stays put when the target item is itself an
    /// obstacle or already carries an insect, or the target node has an obstacle other than cloud,
    /// fire or guard.
    /// </summary>
    void GenerateObstacleInsect(ANode curNode)
    {
        if (curNode.IsTop)
        {
            NetworkSender.SendPlayerWin(1);
        }
        else
        {
            ANode nextNode = NodeUpper(curNode);
            if (nextNode != null)
            {
                if (nextNode.item == null)
                    return;
                if (nextNode.item.obstacle != null &&
                nextNode.item.obstacle.type == ITEM_TYPE.OBSTACLE_BLIGHT_INSECT)
                    return;
                if (ItemDef.IsObstacle(nextNode.item.type))
                    return;
                if (nextNode.obstacle != null &&
                nextNode.obstacle.type != ITEM_TYPE.OBSTACLE_CLOUD &&
                nextNode.obstacle.type != ITEM_TYPE.OBSTACLE_FIRE &&
                nextNode.obstacle.type != ITEM_TYPE.OBSTACLE_GUARD)
                    return;

                nextNode.MoveObstacle(curNode.item.obstacle);
            }
        }
    }

    /// <summary>
    /// Returns every zapped gem on the board to normal.
    /// </summary>
    void RestoreZappedGems()
    {
        for (int i = 0; i < _nodes.Count; i++)
        {
            if (_nodes[i].item != null && _nodes[i].item.IsZappedGem())
            {
                _nodes[i].item.RestoreZappedGem();
            }
        }
    }

    /// <summary>
    /// Recolors up to nCount random normal gems that aren't already itemColor, then starts a
    /// cascade because the new colors can form matches.
    /// </summary>
    public void GenerateRandomGems(int itemColor, int nPowerColor, int nCount)
    {
        List<AItem> items = GetRandomNormalGems(nCount, itemColor);
        for(int i=0; i< items.Count; i++)
        {
            items[i].node.ChangeNormalGemColor(itemColor, nPowerColor, true);
        }

        FindMatches();
    }

    /// <summary>
    /// Turns up to nCount random normal gems into single bombs tagged with the power color.
    /// </summary>
    public void GenerateBomb(int nPowerColor, int nCount)
    {
        List<AItem> items = GetRandomNormalGems(nCount);
        for (int i = 0; i < items.Count; i++)
        {
            items[i].node.ChangeToSpecial(ITEM_TYPE.GEM_SINGLE_BOMB, nPowerColor);
        }
    }

    /// <summary>
    /// Each chosen gem becomes the bomb matching its own type.
    /// </summary>
    public void GenerateColorBomb(int nPowerColor, int nCount)
    {
        List<AItem> items = GetRandomNormalGems(nCount);
        for (int i = 0; i < items.Count; i++)
        {
            ITEM_TYPE colorBomb = ItemDef.GetBombGem(items[i].type);
            items[i].node.ChangeToSpecial(colorBomb, nPowerColor);
        }
    }

    /// <summary>
    /// Each chosen gem becomes a column or a row sweep of its type, with even odds from the shared
    /// RNG.
    /// </summary>
    public void GenerateColorSweep(int nPowerColor, int nCount)
    {
        List<AItem> items = GetRandomNormalGems(nCount);
        for (int i = 0; i < items.Count; i++)
        {
            int ranValue = RandomRange(0, 2);
            if (ranValue == 0)
            {
                ITEM_TYPE colorSweep = ItemDef.GetColGem(items[i].type);
                items[i].node.ChangeToSpecial(colorSweep, nPowerColor);
            }
            else
            {
                ITEM_TYPE rowSweep = ItemDef.GetRowGem(items[i].type);
                items[i].node.ChangeToSpecial(rowSweep, nPowerColor);
            }
        }
    }

    /// <summary>
    /// Turns up to nCount random normal gems into rainbows.
    /// </summary>
    public void GenerateRainbow(int nPowerColor, int nCount)
    {
        List<AItem> items = GetRandomNormalGems(nCount);
        for (int i = 0; i < items.Count; i++)
        {
            items[i].node.ChangeToSpecial(ITEM_TYPE.GEM_RAINBOW, nPowerColor);
        }
    }

    /// <summary>
    /// Uses UnityRandom rather than the seeded RNG, so it does not advance the shared sequence.
    /// </summary>
    public ANode GetRandomNode()
    {
        return _nodes[UnityRandom.Range(0, _nodes.Count)];
    }

    /// <summary>
    /// Items within Manhattan distance 3 of the node, the node itself included: 1 + 4 + 8 + 12 = 25
    /// cells away from the edges. Empty cells contribute null entries.
    /// </summary>
    public List<AItem> ItemAround25(ANode node)
    {
        List<AItem> items = new List<AItem>();
        for (int i = node.i - 3; i <= node.i + 3; i++)
        {
            for (int j = node.j - 3; j <= node.j + 3; j++)
            {
                if (GetNode(i, j) != null && Mathf.Abs(node.i - i) + Math.Abs(node.j - j) <= 3)
                {
                    items.Add(GetNode(i, j).item);
                }
            }
        }

        Debug.Log("ItemAround25=" + items);

        return items;
    }

    /// <summary>
    /// Up to seven neighbouring nodes holding normal gems: the 3×3 block minus the node itself and
    /// the cell straight above it.
    /// </summary>
    public List<ANode> NodeAroundNormal7(ANode node)
    {
        List<ANode> items = new List<ANode>();
        for (int i = node.i - 1; i <= node.i + 1; i++)
        {
            for (int j = node.j - 1; j <= node.j + 1; j++)
            {
                ANode findNode = GetNode(i, j);
                if (findNode == null) continue;
                if (node.i == findNode.i && node.j == findNode.j) continue;
                if (node.i - 1 == findNode.i && node.j == findNode.j) continue;               
                if (findNode.item != null && findNode.item.IsNormalGem()) items.Add(findNode);
            }
        }

        return items;
    }

    /// <summary>
    /// Nearest node above in the same column that holds an item, or null.
    /// </summary>
    public ANode NodeUpper(ANode node)
    {
        for (int i = node.i - 1; i >= 0; i--)
        {
            ANode findNode = GetNode(i, node.j);
            if (findNode == null)
                continue;
          
            if (findNode.item != null)
            {
                return findNode;
            }
        }

        return null;
    }

    /// <summary>
    /// Items on both diagonals through the node plus the node's own item; for a node at row 3,
    /// column 3, row 1 contributes columns 1 and 5, and row 5 the same columns.
    /// </summary>
    public List<AItem> XCrossItems(ANode node)
    {
        List<AItem> items = new List<AItem>();
        for (int row = 0; row < Node.MAX_ROW; row++)
        {
            if (row < node.i)
            {
                ANode leftNode = GetNode(row, node.j - (node.i - row));
                ANode rightNode = GetNode(row, node.j + (node.i - row));
                if (leftNode != null && leftNode.item != null)
                {
                    items.Add(leftNode.item);
                }
                if (rightNode != null && rightNode.item != null)
                {
                    items.Add(rightNode.item);
                }
            }
            else if (row == node.i)
            {
                if (node.item != null)
                {
                    items.Add(node.item);
                }
            }
            else if (row > node.i)
            {
                ANode leftNode = GetNode(row, node.j - (row - node.i));
                ANode rightNode = GetNode(row, node.j + (row - node.i));
                if (leftNode != null && leftNode.item != null)
                {
                    items.Add(leftNode.item);
                }
                if (rightNode != null && rightNode.item != null)
                {
                    items.Add(rightNode.item);
                }
            }
        }
        return items;
    }

    /// <summary>
    /// Items in a column from startRow downward, stopping at a boulder, then from startRow - 1
    /// upward, again stopping at a boulder; empty cells are skipped. Keys are row numbers, so the
    /// list comes back top to bottom.
    /// </summary>
    public List<AItem> ColumnItems(int startRow, int column)
    {
        SortedList<int, AItem> items = new SortedList<int, AItem>();
        for (int n = startRow; n < Node.MAX_ROW; n++)
        {
            ANode node = GetNode(n, column);
            if (node.item == null) continue;
            if (node.item.type == ITEM_TYPE.OBSTACLE_BOULDER) break;
            items.Add(n, node.item);
        }

        for (int n = startRow - 1; n >= 0; n--)
        {
            ANode node = GetNode(n, column);
            if (node.item == null) continue;
            if (node.item.type == ITEM_TYPE.OBSTACLE_BOULDER) break;
            items.Add(n, node.item);
        }

        return items.Values.ToList<AItem>();
    }

    /// <summary>
    /// Same as ColumnItems along a row: right from startCol, then left, stopping at boulders,
    /// returned left to right.
    /// </summary>
    public List<AItem> RowItems(int row, int startCol)
    {
        SortedList<int, AItem> items = new SortedList<int, AItem>();
        for (int n = startCol; n < Node.MAX_COL; n++)
        {
            ANode node = GetNode(row, n);
            if (node.item == null) continue;
            if (node.item.type == ITEM_TYPE.OBSTACLE_BOULDER) break;
            items.Add(n, node.item);
        }

        for (int n = startCol - 1; n >= 0; n--)
        {
            ANode node = GetNode(row, n);
            if (node.item == null) continue;
            if (node.item.type == ITEM_TYPE.OBSTACLE_BOULDER) break;
            items.Add(n, node.item);
        }

        return items.Values.ToList<AItem>();
    }

    #region Destory specific aItem
    public void                             DestroyDoubleRainbow()
    {
        StartCoroutine(RunDestroyWholeBoard());
    }

    /// <summary>
    /// Clears every destroyable item one column at a time with a 0.2 s pause, then restores the
    /// previous state and starts a cascade; nothing happens if DESTROYING_ITEMS can't be entered.
    /// </summary>
    IEnumerator RunDestroyWholeBoard()
    {
        GAME_STATE origState = state;
        if (SetState(GAME_STATE.DESTROYING_ITEMS))
        {
            for (int i = 0; i < Node.MAX_COL; i++)
            {
                for (int j = 0; j < Node.MAX_ROW; j++)
                {
                    ANode node = GetNode(j, i);
                    if (node.item != null && ItemDef.DoubleRainbowDestroyable(node.item.type))
                    {
                        node.item.RainbowExplosion();
                        node.item.DestroyItem();
                    }
                }
                yield return new WaitForSeconds(0.2f);
            }
            SetState(origState);
            FindMatches();
        }
    }

    /// <summary>
    /// Destroys the rainbow itself and the items it hits as collateral before blowing up its color.
    /// </summary>
    public void                             DestroyRainbow(AItem rainbowItem, int color)
    {
        AddAdjacentItem(rainbowItem);
        rainbowItem.DestroyItem();
        DestroyAdjacentItems();

        DestroyRainbow(color);
    }

    public void                             DestroyRainbow(int color)
    {
        StartCoroutine(RunDestroyRainbow(color));
    }

    /// <summary>
    /// Collects every rainbow-breakable item of the color, then explodes them 0.1 s apart, skipping
    /// any already being destroyed. After restoring the state it starts a cascade only if
    /// DestroyAdjacentItems did not already start one.
    /// </summary>
    IEnumerator                             RunDestroyRainbow(int color)
    {
        GAME_STATE origState = state;
        if (SetState(GAME_STATE.DESTROYING_ITEMS))
        {
            for (int i = 0; i < _nodes.Count; i++)
            {
                if (_nodes[i].item != null &&
                    ItemDef.IsRainbowBreakable(_nodes[i].item.type) &&
                    _nodes[i].item.color == color)
                {
                    sameColorList.Add(_nodes[i].item);
                }
            }
            yield return new WaitForSeconds(0.1f);
            for (int i = 0; i < sameColorList.Count; i++)
            {
                AItem item = sameColorList[i];
                if (item != null && !item.destroying)
                {
                    item.RainbowExplosion();
                    AddAdjacentItem(item);
                    item.DestroyItem();
                    yield return new WaitForSeconds(0.1f);
                }
            }
            sameColorList.Clear();
            SetState(origState);

            bool destroyed = DestroyAdjacentItems();
            if (!destroyed)  FindMatches();
        }
    }

    /// <summary>
    /// A count of zero destroys every gem of the color; otherwise only nCount of them.
    /// </summary>
    public void                             DestroyColorGem(int color, int nCount)
    {
        if (nCount == 0)
        {
            StartCoroutine(RunDestroyRainbow(color));
        }
        else
        {
            StartCoroutine(RunDestroyGem(color, nCount));
        }
    }

    /// <summary>
    /// Like RunDestroyRainbow, but the candidates are shuffled with the shared RNG and only the
    /// first nCount are exploded; an item found already destroying still uses up one of the nCount
    /// slots.
    /// </summary>
    IEnumerator                             RunDestroyGem(int color, int nCount)
    {
        GAME_STATE origState = state;
        if (SetState(GAME_STATE.DESTROYING_ITEMS))
        {
            for (int i = 0; i < _nodes.Count; i++)
            {
                if (_nodes[i].item != null &&
                    ItemDef.IsRainbowBreakable(_nodes[i].item.type) &&
                    _nodes[i].item.color == color)
                {
                    sameColorList.Add(_nodes[i].item);
                }
            }
            Shuffle(sameColorList);
            yield return new WaitForSeconds(0.1f);
            for (int i = 0; i < sameColorList.Count; i++)
            {
                if (i >=  nCount)
                    break;

                AItem item = sameColorList[i];
                if (item != null && !item.destroying)
                {
                    item.RainbowExplosion();
                    AddAdjacentItem(item);
                    item.DestroyItem();
                    yield return new WaitForSeconds(0.1f);
                }
            }
            sameColorList.Clear();
            SetState(origState);
            bool destroyed = DestroyAdjacentItems();
            if (!destroyed) FindMatches();
        }
    }

    /// <summary>
    /// Removes the attack blocks from every node; called when the opponent runs out of moves.
    /// </summary>
    void DestroyAllATKs()
    {
        for (int i = 0; i < Node.MAX_COL; i++)
        {
            for (int j = 0; j < Node.MAX_ROW; j++)
            {
                GetNode(j, i).DestroyATK();
            }
        }
    }

    /// <summary>
    /// Does nothing when no HP block is on the board.
    /// </summary>
    public void DestroyATKNodes()
    {
        if (ATKNodes.Count > 0)
        {
            StartCoroutine(RunDestroyATKNodes());
        }
    }

    /// <summary>
    /// Destroys the item on one HP node picked with the shared RNG, then restores the state and
    /// starts a cascade.
    /// </summary>
    IEnumerator RunDestroyATKNodes()
    {
        GAME_STATE origState = state;
        if (SetState(GAME_STATE.DESTROYING_ITEMS))
        {
            yield return new WaitForSeconds(0.1f);
            int idx = RandomRange(0, ATKNodes.Count);
            ATKNodes[idx].item.DestroyItem();
            SetState(origState);
            FindMatches();
        }
    }

    void DestroyCleanse()
    {
        
    }

    /// <summary>
    /// Only waits and then starts a cascade inside a DESTROYING_ITEMS phase.
    /// </summary>
    IEnumerator RunDestroyCleanse()
    {
        GAME_STATE origState = state;
        if (SetState(GAME_STATE.DESTROYING_ITEMS))
        {
            yield return new WaitForSeconds(0.1f);

            SetState(origState);
            FindMatches();
        }
    }

    #endregion

    #region Charge Powerup
    /// <summary>
    /// Records, once each, the four orthogonal neighbours of a destroyed item whose type is cleared
    /// by adjacent matches. An item that carries an obstacle itself does not hit its neighbours.
    /// </summary>
    void AddAdjacentItem(AItem checkItem)
    {
        if (checkItem.obstacle !=  null)
            return;

        if (checkItem.Top != null && ItemDef.IsClearedAdjacent(checkItem.Top.type) && !_adjacentsItems.Contains(checkItem.Top))
        {
            _adjacentsItems.Add(checkItem.Top);
        }
        if (checkItem.Right != null && ItemDef.IsClearedAdjacent(checkItem.Right.type) && !_adjacentsItems.Contains(checkItem.Right))
        {
            _adjacentsItems.Add(checkItem.Right);
        }
        if (checkItem.Bottom != null && ItemDef.IsClearedAdjacent(checkItem.Bottom.type) && !_adjacentsItems.Contains(checkItem.Bottom))
        {
            _adjacentsItems.Add(checkItem.Bottom);
        }
        if (checkItem.Left != null && ItemDef.IsClearedAdjacent(checkItem.Left.type) && !_adjacentsItems.Contains(checkItem.Left))
        {
            _adjacentsItems.Add(checkItem.Left);
        }
    }

    // Destory obstacle sorounding GetMatches
    bool DestroyAdjacentItems()
    {
        // Hits each recorded neighbour: an item whose obstacle's DestroyCount returns true stays,
        // everything else is destroyed, and the list is always cleared. If anything was destroyed
        // a new cascade starts and true is returned, telling callers not to start another.
        bool hasDestroyItem = false;
        for(int i=0; i < _adjacentsItems.Count; i++)
        {
            if (_adjacentsItems[i] == null)
                continue;

            if (_adjacentsItems[i].obstacle != null)
            {
                if (_adjacentsItems[i].obstacle.DestroyCount())
                    continue;
            }
                    
            _adjacentsItems[i].DestroyItem();
            hasDestroyItem = true;
        }
        _adjacentsItems.Clear();

        if(hasDestroyItem)
        {
            FindMatches();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only normal gems whose color some AI power-up charges from start the one-second flying hold.
    /// </summary>
    public void CollectChargePowerup(AItem item)
    {
        if (!item.IsNormalGem())
            return;

        List<AIPowerUpItem>     chargeItems = SceneSingleton<AIPowerUpController>.Instance.GetItemColorTarget(item.color);
        if (chargeItems.Count == 0)
            return;

        StartCoroutine(RunCollectChargePowerup());
    }

    /// <summary>
    /// Holds flyingItems up for one second, which keeps IsMatchEnd false and makes DestroyMatches
    /// wait.
    /// </summary>
    IEnumerator RunCollectChargePowerup()
    {
        flyingItems++;

        yield return new WaitForSeconds(1f);

        flyingItems--;
    }

    #endregion

    /// <summary>
    /// Called after a player has no more GetMatches left, checks if the level has been completed yet
    /// Returns true if level complete, false otherwise
    /// </summary>
    public bool IsLevelCompleted()
    {
        if (state == GAME_STATE.GAME_OVER)
            return false;

        // Only in see-saw duels: when the local player has no moves left and the opponent leads on
        // score, the game ends; true is returned only if this call made the GAME_OVER change.
        if (PlayManager.IsSeeSawDuel &&
            _localChar.CurrentMoves <= 0)
        {
            if (_oppChar.CurrentScore > _localChar.CurrentScore)
            {
                if (SetState(GAME_STATE.GAME_OVER))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Sends the win only after the current frame has finished.
    /// </summary>
    IEnumerator RunSendLocalWin()
    {
        yield return new WaitForEndOfFrame();
        NetworkSender.SendPlayerWin(1);
    }

    IEnumerator RunSendOppWin()
    {
        yield return new WaitForEndOfFrame();
        NetworkSender.SendPlayerWinAI(1);
    }

    // except random powerups
    List<AItem>     GetRandomNormalGems(int number, int exceptColor = 0)
    {
        // Picks up to number distinct normal gems with the shared RNG, skipping any on a node with
        // an obstacle, carrying an obstacle, or of exceptColor. Asking for 5 with only 3 eligible
        // returns 3.
        List<AItem> normalGems = new List<AItem>();
        List<AItem> selected = new List<AItem>();

        // collect normal gems on the board
        for (int n = 0; n < _nodes.Count; n++)
        {
            if (_nodes[n].obstacle != null)
                continue;

            if (_nodes[n].item != null && _nodes[n].obstacle== null && _nodes[n].item.obstacle == null &&
                _nodes[n].item.IsNormalGem() && _nodes[n].item.color != exceptColor)
                normalGems.Add(_nodes[n].item);
        }

        while (selected.Count < number && normalGems.Count > 0)
        {
            AItem item = normalGems[RandomRange(0, normalGems.Count)];
            selected.Add(item);
            normalGems.Remove(item);
        }

        return selected;
    }

    // except random powerups
    List<AItem> GetATKNormalGems(int number)
    {
        // Same sampling, limited to gems on HP-block nodes.
        List<AItem> normalGems = new List<AItem>();
        List<AItem> selected = new List<AItem>();

        // collect normal gems on the board
        for (int n = 0; n < ATKNodes.Count; n++)
        {
            if (ATKNodes[n].item != null && ATKNodes[n].obstacle == null && ATKNodes[n].item.obstacle == null &&
                ATKNodes[n].item.IsNormalGem())
                normalGems.Add(ATKNodes[n].item);
        }

        while (selected.Count < number && normalGems.Count > 0)
        {
            AItem item = normalGems[RandomRange(0, normalGems.Count)];
            selected.Add(item);
            normalGems.Remove(item);
        }

        return selected;
    }

    List<AItem> GetTopNormalGems(int nCount)
    {
        // Same sampling, limited to node orders 0 to 7.
        List<AItem> normalGems = new List<AItem>();
        List<AItem> selected = new List<AItem>();

        // collect normal gems on the board
        for (int n = 0; n < 8; n++)
        {
            if (_nodes[n].item != null && _nodes[n].obstacle == null && _nodes[n].item.obstacle == null &&
                _nodes[n].item.IsNormalGem())
                normalGems.Add(_nodes[n].item);
        }

        while (selected.Count < nCount && normalGems.Count > 0)
        {
            AItem item = normalGems[RandomRange(0, normalGems.Count)];
            selected.Add(item);
            normalGems.Remove(item);
        }

        return selected;
    }


    /// <summary>
    /// A swap at an empty or off-board cell is ignored; a click there is ignored too but logs an
    /// error.
    /// </summary>
    public void OtherPlayerSwap(int i, int j, SWAP_DIRECTION dir)
    {
        ANode node = GetNode(i, j);
        if (node == null || node.item == null)
            return;
        node.item.Swap(dir);
    }

    public void OtherPlayerClick(int i, int j)
    {       
        ANode node = GetNode(i, j);
        if (node == null || node.item == null)
        {
            Debug.LogError("[OtherPlayerClick] Node or Item is null!");
            return;
        }

        node.item.OnClicked();
    }

    /// <summary>
    /// AI turn: waits a random think time, lets the power-up controller act (waiting again if it
    /// did), then, if the board still waits for the AI, tries hints in order: attack blocks,
    /// rainbows, abilities, colors. With no move at all it asks the network for a shuffle.
    /// </summary>
    IEnumerator CheckAI()
    {
        float thinkingTime = UnityRandom.Range(AiData.Current.match_min, AiData.Current.match_max);
        yield return new WaitForSeconds(thinkingTime);

        if (SceneSingleton<AIPowerUpController>.Instance.UseAIPowerup())
            yield return new WaitForSeconds(thinkingTime);

        if (state == GAME_STATE.WAITING_AI_SWAP)
        {
            // A successful HP-block search that left no hint action sets _lastGetHintByHPBlock
            // false, so the next search widens to the cells around the blocks.
            if (GetHintByHPBlock())
            {
                if (hintAction != null)
                {
                    _lastGetHintByHPBlock = true;
                    hintAction.DoSwap();
                }
                else
                    _lastGetHintByHPBlock = false;
            }
            else if (GetHintByRainbow() || GetHintByAbility() || GetHintByColor())
            {
                if (hintAction != null)
                {
                    hintAction.DoSwap();
                }
            }
            else
            {
                // The SetState check keeps the shuffle request from being sent twice.
                if (SetState(GAME_STATE.NO_MATCHES_REGENERATING))
                {
                    NetworkSender.SendShuffleBoardAI();
                }
            }
        }
    }

    /// <summary>
    /// Starts a shuffle only if the state can move to NO_MATCHES_REGENERATING.
    /// </summary>
    public void ShuffleBoard()
    {
        if (SetState(GAME_STATE.NO_MATCHES_REGENERATING))
        {
            StartCoroutine(RunNoMatches());
        }
    }

    /// <summary>
    /// Reshuffles all movable normal gems among their own nodes until the color hint finds a move,
    /// tweens them into place, waits, and returns to waiting.
    /// </summary>
    IEnumerator RunNoMatches(bool noMatches = false)
    {
        // Setting this flag suppresses weed growth at the next turn end.
        _lastCleanWeed = true;
        yield return new WaitForSeconds(0.5f);

        float fMaxMovingTime = 0.5f;

        List<AItem> moveItems = new List<AItem>();
        List<ANode> moveNodes = new List<ANode>();

        // move items into other places
        for (int i = 0; i < _nodes.Count; i++)
        {
            AItem item = _nodes[i].item;
            if (item != null && ItemDef.Movable(item) && item.IsNormalGem())
            {
                moveItems.Add(item);
                moveNodes.Add(item.node);
            }
        }
        // must have hint by color...
        do
        {
            // Each try reuses the same node list, so the set of occupied nodes never changes; one
            // frame passes between tries.
            Shuffle(moveItems);

            for (int i = 0; i < moveItems.Count; i++)
            {
                moveNodes[i].item = moveItems[i];
                moveItems[i].SetNode(moveNodes[i]);
            }
            yield return new WaitForEndOfFrame();
        }
        while (!GetHintByColor());

        for (int i = 0; i < moveItems.Count; i++)
        {
            float randomDelay = UnityRandom.Range(0f, 0.3f);
            LeanTween.move(moveItems[i].gameObject, moveItems[i].node.itemPosition, fMaxMovingTime).setEaseOutBack().setDelay(randomDelay).setOnComplete(() =>
            {
            });
        }

        yield return new WaitForSeconds(fMaxMovingTime + 0.1f);

        SetState(GAME_STATE.WAITING_AI_SWAP);

        // When the active AI power-up ability code is 102 the power-up completes instead of a
        // cascade; a shuffle from the opponent's packet ticks zapped items and skips the cascade
        // when one reaches zero.
        if (AIPowerUpItem.CurrentAbility == 102)
        {
            AIPowerUpItem.Current.CompletePowerUp();
        }
        else if (noMatches)
        {
            if (!CheckUserSwap(true, 1))
                FindMatches();
        }
        else
            FindMatches();
    }


    /// <summary>
    /// Shuffles a collection in random order
    /// </summary>
    void Shuffle(IList source)
    {
        // Fisher–Yates shuffle with the shared RNG: Next(i + 1) picks from 0 to i, so the result
        // depends only on the seed and the draws made before it.
        for (int i = source.Count - 1; i > 0; i--)
        {
            int j = RNG.Next(i + 1);
            object temp = source[i];
            source[i] = source[j];
            source[j] = temp;
        }
    }


    /// <summary>
    /// Shuffles in place with UnityRandom and returns the same list, so usingColors keeps the new
    /// order. The integer Range(0, i) excludes i, so each element is swapped with an earlier one.
    /// </summary>
    IList LocalShuffle(IList source)
    {
        for (int i = source.Count - 1; i > 0; i--)
        {
            int j = UnityRandom.Range(0, i);
            object temp = source[i];
            source[i] = source[j];
            source[j] = temp;
        }
        return source;
    }

    #region Find Hint
    [Header("[ Hint ]")]
    public int                              checkHintCall;
    public int                              showHintCall;
    public HintAction                       hintAction;

    /// <summary>
    /// Adds the node's item to hintItems when it has the wanted color and can match; needMove also
    /// requires it to be swappable, since that is the gem that would move.
    /// </summary>
    void CheckHintNode(ANode node, int color, bool needMove = false)
    {
        if (node != null && node.item != null && node.item.color == color)
        {
            if (needMove)
            {
                if (ItemDef.Swappable(node.item.type) && ItemDef.Matchable(node.item.type))
                    hintItems.Add(node.item);
            }
            else
            {
                if (ItemDef.Matchable(node.item.type))
                    hintItems.Add(node.item);
            }
        }
    }

    /// <summary>
    /// True when any hint item sits on a node with an HP block.
    /// </summary>
    bool ContainHPInHintNodes()
    {
        for (int i = 0; i < hintItems.Count; i++)
        {
            if (hintItems[i].node.hp != null)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Finds a swap for the AI by color, in shuffled color order, walking columns then rows. For
    /// each swappable, matchable node, twelve fixed patterns ask whether one neighbour of the color
    /// can move into this cell and line up with two others; the first full pattern wins. A cross
    /// check of all four neighbours follows. On success hintAction holds the swap and hintItems the
    /// match.
    /// </summary>
    bool GetHintByColor()
    {
        foreach (int color in LocalShuffle(usingColors))
        {
            for (int j = 0; j < Node.MAX_COL; j++)
            {
                for (int i = 0; i < Node.MAX_ROW; i++)
                {
                    ANode curNode = GetNode(i, j);
                    if (curNode != null)
                    {
                        if (curNode.item == null || !curNode.item.Swappable() || !ItemDef.Matchable(curNode.item))
                            continue;

                        hintAction = null;
                        hintItems.Clear();
                        // First pattern: the gem below moves up into this cell beside the two gems
                        // on its left, so a BOTTOM swap makes a row of three. The other patterns
                        // cover each direction the gem can come from and each side the pair can
                        // lie on, including a gem moving in from one side to extend a pair on the
                        // other.
                        CheckHintNode(GetNode(i + 1, j), color, true);
                        CheckHintNode(GetNode(i, j - 1), color);
                        CheckHintNode(GetNode(i, j - 2), color);
                        if (hintItems.Count == 3)
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.BOTTOM);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i - 1, j), color, true);
                        CheckHintNode(GetNode(i, j - 1), color);
                        CheckHintNode(GetNode(i, j - 2), color);
                        if (hintItems.Count == 3)
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.TOP);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i + 1, j), color, true);
                        CheckHintNode(GetNode(i, j + 1), color);
                        CheckHintNode(GetNode(i, j + 2), color);
                        if (hintItems.Count == 3)
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.BOTTOM);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i - 1, j), color, true);
                        CheckHintNode(GetNode(i, j + 1), color);
                        CheckHintNode(GetNode(i, j + 2), color);
                        if (hintItems.Count == 3)
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.TOP);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i, j + 1), color, true);
                        CheckHintNode(GetNode(i - 1, j), color);
                        CheckHintNode(GetNode(i - 2, j), color);
                        if (hintItems.Count == 3)
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.RIGHT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i, j + 1), color, true);
                        CheckHintNode(GetNode(i + 1, j), color);
                        CheckHintNode(GetNode(i + 2, j), color);
                        if (hintItems.Count == 3)
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.RIGHT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i, j - 1), color, true);
                        CheckHintNode(GetNode(i - 1, j), color);
                        CheckHintNode(GetNode(i - 2, j), color);
                        if (hintItems.Count == 3)
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.LEFT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i, j - 1), color, true);
                        CheckHintNode(GetNode(i + 1, j), color);
                        CheckHintNode(GetNode(i + 2, j), color);
                        if (hintItems.Count == 3)
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.LEFT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i, j - 1), color, true);
                        CheckHintNode(GetNode(i, j + 1), color);
                        CheckHintNode(GetNode(i, j + 2), color);
                        if (hintItems.Count == 3)
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.LEFT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i, j + 1), color, true);
                        CheckHintNode(GetNode(i, j - 1), color);
                        CheckHintNode(GetNode(i, j - 2), color);
                        if (hintItems.Count == 3)
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.RIGHT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i - 1, j), color, true);
                        CheckHintNode(GetNode(i + 1, j), color);
                        CheckHintNode(GetNode(i + 2, j), color);
                        if (hintItems.Count == 3)
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.TOP);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i + 1, j), color, true);
                        CheckHintNode(GetNode(i - 1, j), color);
                        CheckHintNode(GetNode(i - 2, j), color);
                        if (hintItems.Count == 3)
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.BOTTOM);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        // Cross check: count matching neighbours on the left/right (leftCount) and
                        // top/bottom (topCount); two power gems side by side are swapped with each
                        // other at once.
                        int leftCount = 0;
                        int[] leftArr = { 0, 0 };
                        int topCount = 0;
                        int[] topArr = { 0, 0 };

                        ANode TargetNode = null;
                        TargetNode = curNode.Left;
                        if (TargetNode != null && TargetNode.item != null && ItemDef.Matchable(TargetNode.item) && TargetNode.item.Swappable())
                        {
                            if (TargetNode.item.color == color)
                            {
                                hintItems.Add(TargetNode.item);
                                leftArr[0] = 1;
                                leftCount++;

                            }
                            if (ItemDef.IsPowerGem(curNode.item) && ItemDef.IsPowerGem(TargetNode.item))
                            {
                                hintItems.Add(curNode.item);
                                hintItems.Add(TargetNode.item);
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.LEFT);
                                return true;
                            }
                        }
                        TargetNode = curNode.Right;
                        if (TargetNode != null && TargetNode.item != null && ItemDef.Matchable(TargetNode.item) && TargetNode.item.Swappable())
                        {
                            if (TargetNode.item.color == color)
                            {
                                hintItems.Add(TargetNode.item);
                                leftArr[1] = 1;
                                leftCount++;
                            }
                            if (ItemDef.IsPowerGem(curNode.item) && ItemDef.IsPowerGem(TargetNode.item))
                            {
                                hintItems.Add(curNode.item);
                                hintItems.Add(TargetNode.item);
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.RIGHT);
                                return true;
                            }
                        }
                        TargetNode = curNode.Top;
                        if (TargetNode != null && TargetNode.item != null && ItemDef.Matchable(TargetNode.item) && TargetNode.item.Swappable())
                        {
                            if (TargetNode.item.color == color)
                            {
                                hintItems.Add(TargetNode.item);
                                topArr[0] = 1;
                                topCount++;
                            }
                            if (ItemDef.IsPowerGem(curNode.item) && ItemDef.IsPowerGem(TargetNode.item))
                            {
                                hintItems.Add(curNode.item);
                                hintItems.Add(TargetNode.item);
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.TOP);
                                return true;
                            }
                        }
                        TargetNode = curNode.Bottom;
                        if (TargetNode != null && TargetNode.item != null && ItemDef.Matchable(TargetNode.item) && TargetNode.item.Swappable())
                        {
                            if (TargetNode.item.color == color)
                            {
                                hintItems.Add(TargetNode.item);
                                topArr[1] = 1;
                                topCount++;
                            }
                            if (ItemDef.IsPowerGem(curNode.item) && ItemDef.IsPowerGem(TargetNode.item))
                            {
                                hintItems.Add(curNode.item);
                                hintItems.Add(TargetNode.item);
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.BOTTOM);
                                return true;
                            }
                        }


                        // Three neighbours of the color: the lone one on the short axis moves in.
                        // With top and bottom matching plus the left one, LEFT brings the left gem
                        // between them for a vertical three; with three neighbours the counts can
                        // never be equal.
                        if (hintItems.Count == 3)
                        {
                            if (topCount > leftCount && leftArr[0] == 1)
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.LEFT);
                                return true;
                            }
                            else if (topCount > leftCount && leftArr[1] == 1)
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.RIGHT); return true;
                            }
                            else if (topCount < leftCount && topArr[0] == 1)
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.TOP);  return true;
                            }
                            else if (topCount < leftCount && topArr[1] == 1)
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.BOTTOM); return true;
                            }

                            hintAction = null;
                            hintItems.Clear();
                        }
                        else if (hintItems.Count == 4)
                        {
                            if (ItemDef.Movable(hintItems[0].node.item))     
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.LEFT);
                                hintItems.RemoveAt(1);
                                return true;
                            }
                            else if(ItemDef.Movable(hintItems[1].node.item))
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.RIGHT);
                                hintItems.RemoveAt(0);
                                return true;
                                
                            }
                            else if(ItemDef.Movable(hintItems[2].node.item))
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.TOP);
                                hintItems.RemoveAt(3);
                                return true;
                            }
                            else if(ItemDef.Movable(hintItems[3].node.item))
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.BOTTOM);
                                hintItems.RemoveAt(2);
                                return true;
                            }

                            hintAction = null;
                            hintItems.Clear();
                        }
                        else
                        {
                            hintAction = null;
                            hintItems.Clear();
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// _checkBlockCall counts down the GetHintByHPBlock calls to skip before the next targeted
    /// search.
    /// </summary>
    [Header("[ Check AI ")]
    int                                     _checkBlockCall = 0;

    /// <summary>
    /// True: search from the HP nodes themselves; false: from their 3×3 neighbourhoods. Every call
    /// that ends without a hint, a skipped call included, sets it false.
    /// </summary>
    bool    _lastGetHintByHPBlock = true;
    /// <summary>
    /// Attack-block hint, throttled. Each call lowers the counter; when it is zero and blocks
    /// exist, the search runs and the counter is reset to a random value from AiData's block range,
    /// or 0 with a single block so every call searches. A reset to 3 means the next two calls skip
    /// and the third searches. It uses GetHintByColor's patterns but needs an HP node among the
    /// matched items.
    /// </summary>
    bool GetHintByHPBlock()
    {
        if (_checkBlockCall > 0)
            _checkBlockCall--;

        if (ATKNodes.Count > 0 && _checkBlockCall == 0)
        {
            _checkBlockCall = UnityRandom.Range(AiData.Current.block_min, AiData.Current.block_max);
            if (ATKNodes.Count == 1)
                _checkBlockCall = 0;

            List<ANode> items = new List<ANode>();
            for (int n = 0; n < ATKNodes.Count; n++)
            {
                if (_lastGetHintByHPBlock)
                {
                    items.Add(ATKNodes[n]);
                }
                else
                {
                    items.AddRange(ATKNodes[n].NodeAround9);
                }
            }
            Debug.LogFormat("##### GetHintByHPBlock {0}, {1}", items.Count, _lastGetHintByHPBlock);
            foreach (int color in LocalShuffle(usingColors))
            {
                for (int n = 0; n < items.Count; n++)
                {
                    ANode curNode = items[n];
                    int i = curNode.i;
                    int j = curNode.j;

                    if (curNode != null)
                    {
                        if (curNode.item == null || !curNode.item.Swappable() || !ItemDef.Matchable(curNode.item))
                            continue;

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i + 1, j), color, true);
                        CheckHintNode(GetNode(i, j - 1), color);
                        CheckHintNode(GetNode(i, j - 2), color);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.BOTTOM);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i - 1, j), color, true);
                        CheckHintNode(GetNode(i, j - 1), color);
                        CheckHintNode(GetNode(i, j - 2), color);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.TOP);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i + 1, j), color, true);
                        CheckHintNode(GetNode(i, j + 1), color);
                        CheckHintNode(GetNode(i, j + 2), color);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.BOTTOM);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i - 1, j), color, true);
                        CheckHintNode(GetNode(i, j + 1), color);
                        CheckHintNode(GetNode(i, j + 2), color);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.TOP);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i, j + 1), color, true);
                        CheckHintNode(GetNode(i - 1, j), color); 
                        CheckHintNode(GetNode(i - 2, j), color);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.RIGHT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i, j + 1), color, true);
                        CheckHintNode(GetNode(i + 1, j), color);
                        CheckHintNode(GetNode(i + 2, j), color);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.RIGHT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i, j - 1), color, true);
                        CheckHintNode(GetNode(i - 1, j), color);
                        CheckHintNode(GetNode(i - 2, j), color);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.LEFT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i, j - 1), color, true);
                        CheckHintNode(GetNode(i + 1, j), color);
                        CheckHintNode(GetNode(i + 2, j), color);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.LEFT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i, j - 1), color, true);
                        CheckHintNode(GetNode(i, j + 1), color);
                        CheckHintNode(GetNode(i, j + 2), color);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.LEFT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i, j + 1), color, true);
                        CheckHintNode(GetNode(i, j - 1), color);
                        CheckHintNode(GetNode(i, j - 2), color);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.RIGHT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i - 1, j), color, true);
                        CheckHintNode(GetNode(i + 1, j), color);
                        CheckHintNode(GetNode(i + 2, j), color);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.TOP);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();
                        CheckHintNode(GetNode(i + 1, j), color, true);
                        CheckHintNode(GetNode(i - 1, j), color);
                        CheckHintNode(GetNode(i - 2, j), color);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(curNode.item, SWAP_DIRECTION.BOTTOM);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        int leftCount = 0;
                        int[] leftArr = { 0, 0 };
                        int topCount = 0;
                        int[] topArr = { 0, 0 };

                        ANode TargetNode = null;
                        TargetNode = curNode.Left;
                        if (TargetNode != null && TargetNode.item != null && ItemDef.Matchable(TargetNode.item) && TargetNode.item.Swappable())
                        {
                            if (TargetNode.item.color == color)
                            {
                                hintItems.Add(TargetNode.item);
                                leftArr[0] = 1;
                                leftCount++;
                            }
                            if (ItemDef.IsPowerGem(curNode.item) && ItemDef.IsPowerGem(TargetNode.item))
                            {
                                hintItems.Add(curNode.item);
                                hintItems.Add(TargetNode.item);
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.LEFT);
                                return true;
                            }
                        }
                        TargetNode = curNode.Right;
                        if (TargetNode != null && TargetNode.item != null && ItemDef.Matchable(TargetNode.item) && TargetNode.item.Swappable())
                        {
                            if (TargetNode.item.color == color)
                            {
                                hintItems.Add(TargetNode.item);
                                leftArr[1] = 1;
                                leftCount++;
                            }
                            if (ItemDef.IsPowerGem(curNode.item) && ItemDef.IsPowerGem(TargetNode.item))
                            {
                                hintItems.Add(curNode.item);
                                hintItems.Add(TargetNode.item);
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.RIGHT);
                                return true;
                            }
                        }
                        TargetNode = curNode.Top;
                        if (TargetNode != null && TargetNode.item != null && ItemDef.Matchable(TargetNode.item) && TargetNode.item.Swappable())
                        {
                            if (TargetNode.item.color == color)
                            {
                                hintItems.Add(TargetNode.item);
                                topArr[0] = 1;
                                topCount++;
                            }
                            if (ItemDef.IsPowerGem(curNode.item) && ItemDef.IsPowerGem(TargetNode.item))
                            {
                                hintItems.Add(curNode.item);
                                hintItems.Add(TargetNode.item);
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.TOP);
                                return true;
                            }
                        }
                        TargetNode = curNode.Bottom;
                        if (TargetNode != null && TargetNode.item != null && ItemDef.Matchable(TargetNode.item) && TargetNode.item.Swappable())
                        {
                            if (TargetNode.item.color == color)
                            {
                                hintItems.Add(TargetNode.item);
                                topArr[1] = 1;
                                topCount++;
                            }
                            if (ItemDef.IsPowerGem(curNode.item) && ItemDef.IsPowerGem(TargetNode.item))
                            {
                                hintItems.Add(curNode.item);
                                hintItems.Add(TargetNode.item);
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.BOTTOM);
                                return true;
                            }
                        }

                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            if (topCount > leftCount && leftArr[0] == 1)
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.LEFT);
                                return true;
                            }
                            else if (topCount > leftCount && leftArr[1] == 1)
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.RIGHT);
                                return true;
                            }
                            else if (topCount < leftCount && topArr[0] == 1)
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.TOP);
                                return true;
                            }
                            else if (topCount < leftCount && topArr[1] == 1)
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.BOTTOM);
                                return true;
                            }

                            hintAction = null;
                            hintItems.Clear();
                        }
                        else if (hintItems.Count == 4 && ContainHPInHintNodes())
                        {
                            if (ItemDef.Movable(hintItems[0].node.item))
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.LEFT);
                                hintItems.RemoveAt(1);
                                return true;
                            }
                            else if (ItemDef.Movable(hintItems[1].node.item))
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.RIGHT);
                                hintItems.RemoveAt(0);
                                return true;

                            }
                            else if (ItemDef.Movable(hintItems[2].node.item))
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.TOP);
                                hintItems.RemoveAt(3);
                                return true;
                            }
                            else if (ItemDef.Movable(hintItems[3].node.item))
                            {
                                hintAction = new HintAction(curNode.item, SWAP_DIRECTION.BOTTOM);
                                hintItems.RemoveAt(2);
                                return true;
                            }

                            hintAction = null;
                            hintItems.Clear();
                        }
                        else
                        {
                            hintAction = null;
                            hintItems.Clear();
                        }
                    }
                }
            }
        }
        _lastGetHintByHPBlock = false;
        return false;
    }

    /// <summary>
    /// Rainbow hint: the first listed rainbow with a neighbour it can swap with, trying left,
    /// right, top, then bottom.
    /// </summary>
    bool GetHintByRainbow()
    {
        for (int i = 0; i < _rainbowItems.Count; i++)
        {
            ANode node = _rainbowItems[i].node;
            if (node != null)
            {
                if (node.item == null)
                    continue;

                if (ItemDef.IsRainBow(node.item))
                {
                    ANode otherNode = null;
                    otherNode = node.Left;
                    if (otherNode != null && otherNode.item != null && ItemDef.RainbowSwappable(otherNode.item))
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.LEFT);
                        hintItems.Add(node.item);
                        return true;
                    }

                    otherNode = node.Right;
                    if (otherNode != null && otherNode.item != null && ItemDef.RainbowSwappable(otherNode.item))
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.RIGHT);
                        hintItems.Add(node.item);
                        return true;
                    }
                    otherNode = node.Top;
                    if (otherNode != null && otherNode.item != null && ItemDef.RainbowSwappable(otherNode.item))
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.TOP);
                        hintItems.Add(node.item);
                        return true;
                    }
                    otherNode = node.Bottom;
                    if (otherNode != null && otherNode.item != null && ItemDef.RainbowSwappable(otherNode.item))
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.BOTTOM);
                        hintItems.Add(node.item);
                        return true;
                    }
                }
            }
        }
        hintAction = null;
        hintItems.Clear();
        return false;
    }

    /// <summary>
    /// Ability hint: an ability item chosen with UnityRandom, activated in place with CENTER.
    /// </summary>
    bool GetHintByAbility()
    {
        if (_abilities.Count > 0)
        {
            int targetIndex = UnityRandom.Range(0, _abilities.Count);
            hintAction = new HintAction(_abilities[targetIndex], SWAP_DIRECTION.CENTER);
            hintItems.Add(_abilities[targetIndex]);
            return true;
        }
        hintAction = null;
        hintItems.Clear();
        return false;
    }

    #endregion

    /// <summary>
    /// Called by name through Invoke 0.8 s after a state packet.
    /// </summary>
    public void OnCreatureDamaged()
    {
        CreatureController.Instance.OnLocalDamaged(false);
        CreatureController.Instance.RunCameraMove(false);
    }

    /// <summary>
    /// Skips NONE and PASS_THROUGH tiles going up and returns the first movable item above;
    /// otherwise returns the node's own item, or null when there is no node above.
    /// </summary>
    public AItem GetUpperItem(ANode node)
    {
        ANode topNode = node.Top;
        if (topNode == null)
            return null;

        if (topNode.tile.type == TILE_TYPE.NONE || topNode.tile.type == TILE_TYPE.PASS_THROUGH)
            return GetUpperItem(topNode);

        if (topNode.item != null && ItemDef.Movable(topNode.item))
            return topNode.item;

        return node.item;
    }
}
