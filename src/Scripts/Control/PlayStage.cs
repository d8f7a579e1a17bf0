/*
 * Runs the local match-3 board. A server start packet seeds the shared generator and supplies the
 * first items, and the board is then built, animated in and left waiting for swaps. Each settled
 * swap enters DestroyMatches, which loops: it finds matches, turns some of them into special gems,
 * destroys them and refills the board through Drop and Move until no match is left, then handles
 * turns, obstacles, hints and popups. The public counters destroyingItems, droppingItems,
 * flyingItems and matching gate both that loop and IsMatchEnd. This class waits on all four but
 * raises only flyingItems and matching itself. Packets routed by OnPacket trigger power-ups,
 * obstacle attacks, shuffles and the end-of-match sequence, while CheckHint and ShowHint restart
 * each other to keep a suggested move on screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

/// <summary>
/// Scene singleton. The static MainCanvas property reads the live instance through _instance.
/// OnInit adds the packet, network-close and scene-loaded handlers, and OnDestroy removes the same
/// three.
/// </summary>
public class PlayStage : SceneSingleton<PlayStage>
{
    [Header("[ Main Canvas ]")]
    public Canvas mainCanvas;
    public static Canvas MainCanvas { get { return _instance.mainCanvas; } }
    
    /// <summary>
    /// Counts local swaps whose whole cascade has finished. It is raised only in the last
    /// DestroyMatches pass of a swap, and only while SwapTransaction.activeLocalTx is above zero.
    /// </summary>
    public int swapSuccessCnt = 0;
    /// <summary>
    /// Counts finished swaps in a row in which _remainATK did not drop. It resets when a block is
    /// hit, when no blocks remain, and when the BlightTilePopup is opened.
    /// </summary>
    public int swapWithoutATKCnt = 0;

    /// <summary>
    /// Shared generator behind Random, RandomRange and Shuffle. _GC_GAME_START_NOTI creates it from
    /// the server start tick, and _GC_SYNC_BOARD_NOTI rebuilds it from a new tick. UnityRandom
    /// draws elsewhere in this class come from a separate source and do not advance it.
    /// </summary>
    public static IRandom RNG;

    /// <summary>
    /// Passes straight through to RNG. RNG is a static field with no value until the start packet
    /// arrives, so a call made before that throws on the null reference.
    /// </summary>
    public static int Random(int size)
    {
        int rand = RNG.Next(size);
        return rand;
    }

    /// <summary>
    /// Callers such as GetRandomNormalGems pass a list's Count as max and use the result directly
    /// as an index into that list.
    /// </summary>
    public static int RandomRange(int min, int max)
    {
        int rand = RNG.Next(min, max);
        return rand;
    }

    [Header("[ Board variables ]")]
    public GAME_STATE state;
    /// <summary>
    /// Number of refill passes in DestroyMatches. Nothing in this class resets it, so once it
    /// reaches Configure.encouragingPopup, every settled cascade that ends in WAITING_USER_SWAP
    /// opens the inspiring popup.
    /// </summary>
    public int dropTime = 0;

    /// <summary>
    /// Every node of the grid in row-major order, so index = NodeOrder(i, j) = i * MAX_COL + j.
    /// GenerateBoard fills it once, and GetNode(order) indexes it directly.
    /// </summary>
    List<Node> _nodes = new List<Node>();
    /// <summary>
    /// Lowest playable node of each column, filled by GenerateNodeInfo. DestroyItemsOnBottom checks
    /// only these nodes for boulders and seeds.
    /// </summary>
    List<Node> _nodesOnBottom = new List<Node>();
    /// <summary>
    /// Nodes under fire obstacles, queued at the end of a turn. DestroyItemsOnFire consumes and
    /// clears them during the next DestroyMatches pass.
    /// </summary>
    List<Node> _nodesOnFire = new List<Node>();

    [Header("[ Booster ]")]
    public Item ovenTouchItem = null;

    [Header("[ Check ]")]
    public int destroyingItems = 0;
    public int droppingItems = 0;
    public int flyingItems = 0;
    /// <summary>
    /// True only when the local swap lock is off and all four counters are zero. Update uses it to
    /// leave DESTROYING_ITEMS, and incoming opponent power-ups use it to decide whether to place
    /// obstacles at once or queue them.
    /// </summary>
    public bool IsMatchEnd { get { if (!SwapLock.Local && destroyingItems == 0 && droppingItems == 0 && flyingItems == 0 && matching == 0) { return true; } else { return false; } } }

    /// <summary>
    /// Number of DestroyMatches coroutines running at the same time. Only the run that brings it
    /// back to zero does the end-of-turn work.
    /// </summary>
    public int matching = 0;

    /// <summary>
    /// Colors that can appear on the board, minus the colors of gem objectives. OnInit moves those
    /// objective colors into objectiveColors, and the hint searches try objectiveColors first.
    /// </summary>
    List<int> usingColors = new List<int>();
    List<int> objectiveColors = new List<int>();
    /// <summary>
    /// Per-color count of collected gems, filled by AddColorScore. SendColorScore turns each count
    /// into a charge event and zeroes it.
    /// </summary>
    Dictionary<int, int> _colorScores = new Dictionary<int, int>();

    /// <summary>
    /// These three lists are kept only through the Add/Remove methods below. Rainbows feed
    /// GetHintByRainbow, abilities feed GetHintByAbility, and zapped items are stepped by
    /// CheckUserSwap on each swap.
    /// </summary>
    List<Item> _rainbowItems = new List<Item>();
    List<Item> _abilities = new List<Item>();
    List<Item> _zappedItems = new List<Item>();
    /// <summary>
    /// When above zero at the end of a cascade, the colors collected in zapGemsList are sent
    /// through AttackPopup, and then both values are reset.
    /// </summary>
    public int attackItems = 0;

    /// <summary>
    /// Power-up packets sent for the other character. GenerateRandomObstacles() turns them into
    /// obstacles on this board and then clears the list.
    /// </summary>
    List<GC_PowerUpAttackNoti> _obstacleAttacks = new List<GC_PowerUpAttackNoti>();

    [Header("[ Item Lists ]")]
    public List<Item> changingList = new List<Item>();
    /// <summary>
    /// Scratch list shared by RunDestroyRainbow and RunDestroyGem. Each fills it, destroys from it
    /// and clears it before restoring the state.
    /// </summary>
    public List<Item> sameColorList = new List<Item>();
    /// <summary>
    /// Colors of objective gems sent flying in CollectObjective. A color is added only when a
    /// sprite was found for the item type.
    /// </summary>
    public List<int> zapGemsList = new List<int>();

    /// <summary>
    /// Neighbours of destroyed items whose type is cleared by adjacency. AddAdjacentItem fills the
    /// list without duplicates, and DestroyAdjacentItems drains it.
    /// </summary>
    List<Item> _adjacentsItems = new List<Item>();

    List<Obstacle> _obstacleFires = new List<Obstacle>();
    List<Obstacle> _obstacleWildWeeds = new List<Obstacle>();
    List<Obstacle> _obstacles = new List<Obstacle>();

    [Header("[ Swap ]")]
    public Item touchedItem = null;
    public Item swappedItem = null;

    [Header("[ Hint ]")]
    public List<Item> hintItems = new List<Item>();
    /// <summary>
    /// Re-entry counters for the CheckHint and ShowHint coroutines. A second copy that raises its
    /// counter above one stops at once. CancelHint zeroes both.
    /// </summary>
    public int checkHintCall = 0;
    public int showHintCall = 0;
    /// <summary>
    /// Swap picked by the last successful hint search. In simulation mode CheckHint performs it
    /// directly instead of showing it.
    /// </summary>
    public HintAction hintAction = null;

    [Header("[ Creature ]")]
    public GameObject fxOppCreatureApear;

    [Header("[ Opening ]")]
    public GameObject fxMatchStart;
    public GameObject fxReady;
    /// <summary>
    /// Nodes that received an HP block in GenerateAttackLayer. GetHintByHPBlock uses them as
    /// pivots, and ApplyBreak1Skill picks from them first.
    /// </summary>
    public List<Node> ATKNodes = new List<Node>();

    [Header("[ Check AI ")]
    int _checkBlockCall = 0;

    [Header("[ Ending ]")]
    public GameObject fxPVEMatchWin;
    public GameObject fxPVEMatchLose;

    [Header("[ PowerUp ]")]
    public GameObject fxPowerupPrompt;

    [Header("[ Board Camera ]")]
    public SpriteRenderer boardBacking;
    public SpriteRenderer boardPvEBacking;
    public Camera boardCam;
    public Camera onTopCam;
    public Camera mainCam;

    [Header("[ FTUE Mask ]")]
    public GameObject goFTUEMask;

    /// <summary>
    /// Cached by NodeLocalPosition. Vector3.zero means the value has not been computed yet.
    /// </summary>
    Vector3 _firstNodePosition = Vector3.zero;

    /// <summary>
    /// Both are set from the start packet's character list. Most methods here read _localChar
    /// without a null check, so they depend on that packet having arrived first.
    /// </summary>
    SproutCharacter _localChar = null;
    SproutCharacter _oppChar = null;

    /// <summary>
    /// Ability indexes queued by GC_CREATE_ABILITY_NOTI. GenerateNewItem uses the oldest one for
    /// the next generated item instead of a random gem.
    /// </summary>
    List<int> _queueAbilities = new List<int>();

    SpriteMask _spriteMask;

    /// <summary>
    /// Counts of live poison and void obstacles. Any poison adds dot damage on each user swap. The
    /// void count switches greyscale on at its first obstacle and off when the last one leaves.
    /// </summary>
    int _obstaclePoisonCount = 0;
    int _obstacleVoidCount = 0;

    /// <summary>
    /// While true, wild weed does not spread at the end of a turn. RemoveObstacle sets it when a
    /// weed is removed and RunNoMatches sets it on a shuffle; only the public setter sets it back
    /// to false.
    /// </summary>
    bool _lastCleanWeed = false;

    public bool LastCleanWeed
    {
        set { _lastCleanWeed = value; }
    }

    #region CreatureActions
    /// <summary>
    /// HP blocks still on the board. It grows by each layout value in GenerateAttackLayer and by
    /// one per RestoreAttackLayouts block, and OnHPBlockExplode lowers it by one per block.
    /// </summary>
    int _remainATK = 0;
    /// <summary>
    /// Value of _remainATK at the end of the previous finished swap. Comparing the two shows
    /// whether the swap destroyed any block.
    /// </summary>
    int _lastSwapRemainATK = 0;

    /// <summary>
    /// Damage gathered from HP blocks during one SeeSaw cascade. It is scaled by the combo bonus
    /// when the cascade ends, then sent with SendPlayerState and zeroed.
    /// </summary>
    int _sendDamage = 0;
    int _sendDamageSingle = 0;
    /// <summary>
    /// Number of match groups destroyed in the current cascade. DestroyMatches uses it for the
    /// combo bonus and resets it when no more items are being destroyed.
    /// </summary>
    int _comboCount = 0;
    public int ComboCount
    {
        get { return _comboCount; }
        set { _comboCount = value; }
    }

    /// <summary>
    /// Multiplier on damage per block. Update sets it to 1 before overtime and to maxTimeBonus once
    /// MatchDuration reaches overtimeStart. OnInit sets it to 0, and it stays 0 until the first
    /// Update.
    /// </summary>
    public float _timeMultiplier = 0f;
    #endregion

    /// <summary>
    /// Compares the packet's charId with the local character set by the start packet. Every packet
    /// handler uses it to split its own events from the opponent's.
    /// </summary>
    bool IsLocalPlayer(int charId)
    {
        if (_localChar.charId == charId)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public int LocalCharId
    {
        get { return _localChar.charId; }
    }

    public int CurrentCreatureSlot
    {
        get { return _localChar.CurrentCreatureSlot; }
    }

    /// <summary>
    /// Scratch lists for Move. _moveNodes is rebuilt on each call, while _moveItems builds up
    /// across Move's recursive calls until MoveItems drops and clears it.
    /// </summary>
    List<Node> _moveNodes = new List<Node>();
    List<Item> _moveItems = new List<Item>();

    /// <summary>
    /// Set by RunFinaleMatch. From then on FindMatches does nothing, so the finale runs
    /// DestroyMatches directly.
    /// </summary>
    bool _isFinaleMatches = false;

    /// <summary>
    /// Prepares a new play scene: it picks the music track, subscribes to packets, network close
    /// and scene loading, resets the counters read by IsMatchEnd and the hint loop, and builds the
    /// color lists the hint search uses.
    /// </summary>
    protected override void OnInit()
    {
        if (PlayManager.IsSeeSawPlay)
        {
            Singleton<AudioManager>.Instance.PlayBackgroundMusic(Singleton<AudioManager>.Instance.bgm_pvp);
        }
        else
        {
            Singleton<AudioManager>.Instance.PlayBackgroundMusic(Singleton<AudioManager>.Instance.bgm_pve);
        }

        // OnDestroy removes these same subscriptions, so a destroyed stage stops receiving
        // packets.
        UnityEventManager.StartListeningPacketEvent("OnPacket", OnPacket);
        UnityEventManager.StartListening("NetworkClose", OnNetworkClose);

        // RunStartGame starts from this callback once the play scene has finished loading, not
        // from OnInit.
        SceneManager.sceneLoaded += OnSceneWasLoaded;

        destroyingItems = 0;
        droppingItems = 0;
        flyingItems = 0;

        matching = 0;
        _obstaclePoisonCount = 0;
        _obstacleVoidCount = 0;

        _timeMultiplier = 0f;
        checkHintCall = 0;
        showHintCall = 0;
        _checkBlockCall = 0;

        _isFinaleMatches = false;

        // May be null if the object has no SpriteMask; UpdateMask checks for that.
        _spriteMask = GetComponent<SpriteMask>();

        // Colors of every available gem type. Gem objectives are moved out of this list below so
        // they can be placed ahead of the shuffled rest.
        for (int i = 0; i < PlayManager.AvailableGems.Count; i++)
        {
            usingColors.Add(ItemDef.GetColor(PlayManager.AvailableGems[i]));
        }

        if (PvEData.Current != null)
        {
            for (int i = 0; i < PvEData.Current.objectives.Count; i++)
            {
                // For each gem objective, the color moves from usingColors to objectiveColors, so
                // GetHintByColor and GetHintByHPBlock try objective colors before any other.
                if (PvEData.Current.objectives[i].objective.type == OBJECTIVE_TYPE.GEM)
                {
                    int nColor = ItemDef.GetColor(PvEData.Current.objectives[i].objective.variable);
                    usingColors.Remove(nColor);
                    objectiveColors.Add(nColor);
                }
            }
        }

        CanvasScaler MCS = MainCanvas.GetComponent<CanvasScaler>();
        Rect rect = MainCanvas.pixelRect;
        // Screens narrower than 0.562 width per height match the canvas by width
        // (matchWidthOrHeight 0) and widen the cameras. For example, 1080x2340 gives 0.46 and
        // takes this branch with the 9.0 sizes, because it is not one of the four listed
        // resolutions.
        if (rect.width / MainCanvas.pixelRect.height < 0.562)
        {
            MCS.matchWidthOrHeight = 0;
            // iPhone X 디바이스 목록
            bool isIphoneX = MainCanvas.pixelRect.width == 1125 && MainCanvas.pixelRect.height == 2436;
            bool isIphoneXS = MainCanvas.pixelRect.width == 11125 && MainCanvas.pixelRect.height == 2436;
            bool isIphoneXSMax = MainCanvas.pixelRect.width == 1242 && MainCanvas.pixelRect.height == 2688;
            bool isIphoneXR = MainCanvas.pixelRect.width == 828 && MainCanvas.pixelRect.height == 1792;

            if (isIphoneX || isIphoneXS || isIphoneXSMax || isIphoneXR)
            {
                mainCam.orthographicSize = 9.86f;
                boardCam.orthographicSize = 9.86f;
                onTopCam.fieldOfView = 52.45f;
            }
            else
            {
                mainCam.orthographicSize = 9.0f;
                boardCam.orthographicSize = 9.0f;
                onTopCam.fieldOfView = 48.5f;
            }
        }

        // Clears the static power-up selection. GenerateRandomGems, GenerateRainbow and
        // GenerateColorSweep animate from PowerUpItem.Last only when it is not null, so a leftover
        // value would send their fly-ins from an old icon.
        PowerUpItem.Current = null;
        PowerUpItem.Last = null;
        PowerUpItem.CurrentAbility = 0;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        UnityEventManager.StopListeningPacketEvent("OnPacket", OnPacket);
        UnityEventManager.StopListening("NetworkClose", OnNetworkClose);

        SceneManager.sceneLoaded -= OnSceneWasLoaded;
    }

    /// <summary>
    /// Only the scene named "3.Play" starts the game. The coroutine is started by name.
    /// </summary>
    void OnSceneWasLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name.Equals("3.Play"))
        {
            // Frees assets no longer referenced after the scene change, before the board and pool
            // are loaded.
            Resources.UnloadUnusedAssets();
            StartCoroutine("RunStartGame");
        }
    }

    /// <summary>
    /// Loads the board and reports load completion. The grid itself is built later, in
    /// _GC_GAME_START_NOTI, from the items carried by that packet.
    /// </summary>
    IEnumerator RunStartGame()
    {
        // The board camera stays off until RunCountdown1 turns it on, so nothing shows before the
        // intro.
        boardCam.enabled = false;
        SproutObjectPool.Instance.Init();
        yield return new WaitForSeconds(0.1f);

        // By default the account's teams are reported. A PvE level without player_loadout replaces
        // them with the level's own creatures.
        List<UserCreature> localCreatures = AccountManager.CurrentUser.GetTeams();

        if (PlayManager.IsPvE)
        {
            // LoadAsyncBoard must finish before the start packet is handled, because GenerateBoard
            // reads LevelLoader's tile and obstacle layers.
            yield return StartCoroutine(LevelLoader.Instance.LoadAsyncBoard(PvEData.Current.board));
            
            // limit_variable is read as a move count or a time, depending on the level's limit
            // type.
            if (PlayManager.LimitType == LIMIT_TYPE.TURN)
            {
                PlayManager.MovesLeft = PvEData.Current.limit_variable;
            }
            else if (PlayManager.LimitType == LIMIT_TYPE.TIME)
            {
                PlayManager.PvETimeLeft = PvEData.Current.limit_variable;
            }

            if (PvEData.Current.player_loadout == false)
            {
                localCreatures = PvEData.Current.localCreatures;
            }
        }
        else
        {
            yield return StartCoroutine(LevelLoader.Instance.LoadAsyncBoard("board_standard9x9"));
        }

        InitBackground.Instance.Reload();
        FTUEPopup.ReloadOnGame();

        // Single play opens the intro tutorial first and reports load completion only from its
        // callback. Without a network connection the match also runs as single play.
        if (PlayManager.IsSingle)
        {
            PlayManager.IsSinglePlay = true;

            CreatureSelector.Instance.Reload();

            FTUEPopup.Open(FTUEStepGroup.Intro, (bool success) => NetworkSender.SendLoadCompleteSingle(localCreatures));
        }
        else
        {
            if (NetworkManager.IsConnected == false)
            {
                PlayManager.IsSinglePlay = true;

                CreatureSelector.Instance.Reload();

                NetworkSender.SendLoadCompleteSingle(localCreatures);
            }
            else
            {
                PlayManager.IsSinglePlay = false;

                CreatureSelector.Instance.Reload();

                NetworkSender.SendLoadComplete(localCreatures);
            }
        }
    }

    void OnApplicationPause(bool paused)
    {
        // While paused, Update adds frame time to MatchPauseSec instead of advancing
        // MatchDuration.
        PlayManager.MatchPaused = paused;
    }

    /// <summary>
    /// Runs each frame: the back key, the end-of-cascade switch back to waiting, the match clock
    /// and the overtime damage multiplier.
    /// </summary>
    void Update()
    {
        // Escape goes only to the popup on top of the OPENPOPUP stack, through
        // SendMessage("OnBackPressed").
        if(Input.GetKeyDown(KeyCode.Escape) && BasePopup.HASPOPUP > 0)
        {
            GameObject obj = BasePopup.OPENPOPUP.Peek();
            obj.SendMessage ("OnBackPressed");
        }

        // This is the only place that leaves DESTROYING_ITEMS without a coroutine: once every
        // counter and the swap lock are clear, the board returns to waiting for a swap.
        if (state == GAME_STATE.DESTROYING_ITEMS && IsMatchEnd)// 매치의 끝 
        {
            SetState(GAME_STATE.WAITING_USER_SWAP);
        }

        // The clock runs from MatchStartSec, which is set when the start tutorial closes, until
        // MatchEndSec is non-zero. Paused time is subtracted: started at 100 s, paused 5 s, now
        // 130 s gives a duration of 25 s.
        if(PlayManager.MatchPaused == false && PlayManager.MatchEndSec == 0f && PlayManager.MatchStartSec > 0f)
        {
            PlayManager.MatchDuration = Time.realtimeSinceStartup - PlayManager.MatchStartSec - PlayManager.MatchPauseSec;
        }else if(PlayManager.MatchPaused == true && PlayManager.MatchStartSec > 0f)
        {
            PlayManager.MatchPauseSec += Time.deltaTime;
        }

        // Switches damage to maxTimeBonus once the match has lasted overtimeStart seconds.
        _timeMultiplier = (PlayManager.MatchDuration >= Configure.Instance.overtimeStart) ? Configure.Instance.maxTimeBonus : 1f;
    }

    /// <summary>
    /// Returns whether the request was accepted. A request for the current state returns false.
    /// After GAME_OVER every request fails except DESTROYING_ITEMS, which returns true without
    /// changing the state, so destroy coroutines still play out and their later SetState(prev)
    /// changes nothing.
    /// </summary>
    private bool SetState(GAME_STATE playState)
    {
        // Logging only; the current state is printed before any change.
        if(playState == GAME_STATE.NO_MATCHES_REGENERATING)
        {
            Debug.LogFormat("State is NO_MATCHES_REGENERATING({0})", state);
        }

        if(state == playState)
        {
            return false;
        }

        if(playState == GAME_STATE.DESTROYING_ITEMS && state == GAME_STATE.GAME_OVER)
        {
            return true;
        }else if (state == GAME_STATE.GAME_OVER)
        {
            return false;
        }

        state = playState;
        
        return true;
    }

    /// <summary>
    /// One point per collected gem of a color; a color's first point creates its entry.
    /// </summary>
    public void AddColorScore(int nColor)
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
    /// Turns each color's points into charge. The loop covers colors 1 to 6; any other key stays in
    /// the dictionary untouched. The event name joins "Charge_" with
    /// Configure.ItemColorToData(color), and each sent count is zeroed so the next cascade starts
    /// fresh.
    /// </summary>
    void SendColorScore()
    {
        for(int i = 1; i < 7; i++)
        {
            if(_colorScores.ContainsKey(i) && _colorScores[i] > 0)
            {
                int nChargeCount = PowerUpController.Instance.GetChargeScore(i, _colorScores[i]);

                UnityEventManager.TriggerIntEvent("Charge_" + Configure.ItemColorToData(i), nChargeCount);
                _colorScores[i] = 0;
            }
        }
    }


    /// <summary>
    /// Builds one node per cell in row-major order, sets its tile from LevelLoader, and gives it an
    /// attack block and an item. randomItems is indexed by node order, so it must hold MAX_ROW *
    /// MAX_COL entries. GenerateAttackLayer reads _localChar, so the characters must already be
    /// assigned. Neighbour and top/bottom data are set only after every node exists.
    /// </summary>
    void GenerateBoard(List<ITEM_TYPE> randomItems)
    {
        for (int i = 0; i < Node.MAX_ROW; i++)
        {
            for (int j = 0; j < Node.MAX_COL; j++)
            {
                int order = NodeOrder(i, j);

                GameObject nodeObj = Instantiate(Resources.Load(Configure.NodePrefab()) as GameObject) as GameObject;
                nodeObj.transform.SetParent(gameObject.transform, false);
                nodeObj.name = "Node " + order;

                Node node = nodeObj.GetComponent<Node>();
                node.board = this;
                node.i = i;
                node.j = j;
                node.order = order;
                Vector3 localPosition = NodeLocalPosition(i, j);

                List<TILE_TYPE> tileLayerData = LevelLoader.Instance.tileLayerData;
                node.tile.type = tileLayerData[order];
                node.tile.LocalPos = localPosition;
                // The item position comes from the tile after LocalPos is set, so the tile is
                // configured before the node copies it.
                node.itemPosition = node.tile.ItemPos;

                _nodes.Add(node);

                GenerateAttackLayer(order, localPosition);
                GenerateItemLayer(order, localPosition, randomItems[order]);
            }
        }

        GenerateNodeInfo();
    }

    /// <summary>
    /// Applies the level's obstacle layer cell by cell. Only PvE runs it, after the fly-in in
    /// RunCountdown2, so obstacles appear on a board that is already shown.
    /// </summary>
    void GenerateObstacles()
    {
        for (int i = 0; i < Node.MAX_ROW; i++)
        {
            for (int j = 0; j < Node.MAX_COL; j++)
            {
                int order = NodeOrder(i, j);
                GenerateObstacleLayer(order, LevelLoader.Instance.obstacleLayerData[order]);
            }
        }
    }

    /// <summary>
    /// Marks the top and bottom playable node of each column, links every node to its eight
    /// neighbours, and sets tile borders. NONE and PASS_THROUGH tiles are skipped when looking for
    /// the ends: if rows 0 and 1 of a column are NONE, row 2 becomes IsTop. Neighbour order is up,
    /// down, left, right, then the four diagonals, with null off the grid.
    /// </summary>
    void GenerateNodeInfo()
    {
        // Top Nodes
        for (int i = 0; i < Node.MAX_COL; i++)
        {
            for (int j = 0; j < Node.MAX_ROW; j++)
            {
                int order = NodeOrder(j, i);
                if(_nodes[order].tile.type == TILE_TYPE.NONE || _nodes[order].tile.type == TILE_TYPE.PASS_THROUGH) { continue; }
                _nodes[order].IsTop = true;
                break;
            }
        }

        // Bottom Nodes
        for (int i = 0; i < Node.MAX_COL; i++)
        {
            // Same scan from the bottom row up. Each column's bottom node is also added to
            // _nodesOnBottom for DestroyItemsOnBottom.
            for (int j = Node.MAX_ROW - 1; j >= 0; j--)
            {
                int order = NodeOrder(j, i);
                if (_nodes[order].tile.type == TILE_TYPE.NONE || _nodes[order].tile.type == TILE_TYPE.PASS_THROUGH) { continue; }
                _nodes[order].IsBottom = true;
                _nodesOnBottom.Add(_nodes[order]);
                break;
            }
        }
        

        // Neighbours
        for (int i = 0; i < Node.MAX_ROW; i++)
        {
            for (int j = 0; j < Node.MAX_COL; j++)
            {
                int order = NodeOrder(i, j);
                _nodes[order].SetNeighbor(GetNode(i - 1, j), GetNode(i + 1, j), GetNode(i, j - 1), GetNode(i, j + 1),
                                          GetNode(i - 1, j - 1), GetNode(i - 1, j + 1), GetNode(i + 1, j - 1), GetNode(i + 1, j + 1));
                _nodes[order].tile.SetBorder();
            }
        }

        // A separate pass, so SetBlockedBorder runs only after every node has its neighbours and
        // its SetBorder call.
        for (int i = 0; i < Node.MAX_ROW; i++)
        {
            for (int j = 0; j < Node.MAX_COL; j++)
            {
                int order = NodeOrder(i, j);
                _nodes[order].tile.SetBlockedBorder();
            }
        }
    }

    /// <summary>
    /// Adds an HP block on a node when the local character's current layout holds a non-zero value
    /// at that order. The value is added to _remainATK and copied to _lastSwapRemainATK, so this is
    /// not counted as a swap without hits. The prefab and attack type come from the current
    /// creature index. The block starts inactive and is listed in ATKNodes.
    /// </summary>
    void GenerateAttackLayer(int order, Vector3 localPosition)
    {
        if (_localChar.currentAttackLayouts == null)
        {
            return;
        }

        if (order >= _localChar.currentAttackLayouts.Count)
        {
            return;
        }

        if (_localChar.currentAttackLayouts[order] == 0)
        {
            return;
        }

        _remainATK += _localChar.currentAttackLayouts[order];
        _lastSwapRemainATK = _remainATK;

        // The creature index is cast to ATTACK_TYPE to pick both the prefab and SetAttackType
        // below.
        GameObject goHP = (GameObject)Instantiate(Resources.Load<GameObject>(HPData.GetAttackPrefab((ATTACK_TYPE)_localChar.CurrentCreatureIndex)));

        if (goHP)
        {
            goHP.transform.SetParent(_nodes[order].gameObject.transform);
            goHP.name = "HP";
            goHP.transform.localPosition = localPosition;

            HPBlock block = goHP.GetComponent<HPBlock>();
            block.SetAttackType(false, (ATTACK_TYPE)_localChar.CurrentCreatureIndex);
            _nodes[order].hp = block;

            ATKNodes.Add(_nodes[order]);
            goHP.SetActive(false);
        }
    }

    /// <summary>
    /// Creates the starting item only on nodes that can store one and when a type was supplied. The
    /// item is deactivated, and RunCountdown2 brings it in with the fly-in effect.
    /// </summary>
    void GenerateItemLayer(int order, Vector3 localPosition, ITEM_TYPE itemData = ITEM_TYPE.NONE)
    {
        if (_nodes[order].CanStoreItem)
        {
            if (itemData == ITEM_TYPE.NONE) { return; }
            Item item = _nodes[order].GenerateItem(itemData);

            if (item != null)
            {
                item.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Only obstacle types change the node. A zap obstacle turns the existing gem into a zapped
    /// gem; every other obstacle replaces the content through ChangeToObstacle.
    /// </summary>
    void GenerateObstacleLayer(int order, ITEM_TYPE obstacle)
    {
        if (ItemDef.IsObstacle(obstacle) == false)
        {
            return;
        }

        Node node = _nodes[order];

        if (obstacle == ITEM_TYPE.OBSTACLE_ZAP)
        {
            node.ChangeZappedGem();
        }
        else
        {
            node.ChangeToObstacle(obstacle);
        }
    }

    /// <summary>
    /// Sends the whole board to the server. Only WAITING_USER_SWAP and KILL_CREATURE allow it. If
    /// any node is empty (for example in the middle of a refill), nothing is sent. Items go as one
    /// char per node holding the item type, and attacks as the char-cast index of each node with an
    /// HP block.
    /// </summary>
    public void SyncBoard()
    {
        if (state != GAME_STATE.WAITING_USER_SWAP && state != GAME_STATE.KILL_CREATURE)
        {
            return;
        }

        List<char> items = new List<char>();
        List<char> attacks = new List<char>();

        for (int i = 0; i < _nodes.Count; i++)
        {
            if (_nodes[i].item == null)
            {
                Debug.LogWarningFormat("#########Fail to sync board state={0}##########", state);
                return;
            }

            items.Add((char)_nodes[i].item.type);

            if (_nodes[i].hp != null)
            {
                attacks.Add((char)i);
            }
        }

        Debug.LogWarningFormat("############## BOARD SYNC HP={0}#####################", attacks.Count);

        NetworkSender.SendSyncBoard(items, attacks);
    }

    /// <summary>
    /// First half of the opening: it starts the timer and the board camera, brings in the creatures
    /// and UI by mode, reveals the attack blocks, then loads the opponent or blob creature before
    /// starting RunCountdown2.
    /// </summary>
    IEnumerator RunCountdown1()
    {
        yield return new WaitForSeconds(1f);

        UIController.Instance.InitTimer();
        UIController.Instance.SetToStartPosition();
        boardCam.enabled = true;

        if (PlayManager.IsPvE)
        {
            // The board is scaled to zero here and grows to full size with DOScale once the intro
            // UI is shown.
            transform.localScale = Vector3.zero;

            CreatureController.Instance.RunStart();

            if (PlayManager.IsSeeSawPlay)
            {
                CreatureController.NextLocal(_localChar);
            }
            else
            {
                CreatureController.LoadAllLocal();
            }

            // In tutorial part 1 the UI is not shown here, and the board grows in after a 0.1 s
            // wait instead of 2 s.
            if (FTUEPopup.CURRENTPART == 1)
            {
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                UIController.Instance.Show();
                PowerUpController.Instance.Show();
                AIPowerUpController.Instance.Show();
                yield return new WaitForSeconds(2f);
            }
            transform.DOScale(Vector3.one, 1f).SetEase(Ease.OutQuart);
            UIController.Instance.ShowDamageGrowIn();
        }
        else // PvP
        {
            transform.localScale = Vector3.zero;
            // In PvP the UI and the board's grow-in wait for the intro popup's callback, while
            // this coroutine goes on after a fixed 3 s.
            IntroPlayPopup.Open(_localChar, _oppChar, () => {
                PowerUpController.Instance.Show();
                AIPowerUpController.Instance.Show();
                UIController.Instance.Show();
                transform.DOScale(Vector3.one, 1f).SetEase(Ease.OutQuart);
            });

            yield return new WaitForSeconds(3f);

            CreatureController.Instance.RunStart();
            CreatureController.NextLocal(_localChar);

            if (QualifyRound.IsAvailable)
            {
                Debug.Log("funnel_step=arena_qr" + QualifyRound.Current.PartNo + "_start");

                UnityEngine.Analytics.Analytics.CustomEvent("funnel", new Dictionary<string, object>
                {
                    { "funnel_step", "arena_qr" + QualifyRound.Current.PartNo + "_start" }
                });
            }

            yield return new WaitForSeconds(2f);
        }

        // AttackBlockTransition returns the stagger window (0.5 s). The wait covers the block
        // pop-ins starting, not all of their animations.
        float TOTAL_APPEARING_TIME = AttackBlockTransition();
        yield return new WaitForSeconds(TOTAL_APPEARING_TIME);

        if (PlayManager.IsSeeSawDuel)
        {
            CreatureController.NextOpp(_oppChar);
            yield return new WaitForSeconds(1.5f);
        }
        else if (PlayManager.HasBlobMonster)
        {
            CreatureController.LoadBlobOpp();
            yield return new WaitForSeconds(1.5f);
        }
        else if (PlayManager.IsSeeSawSingle)
        {
            CreatureController.LoadBlobOppAndMove();
            yield return new WaitForSeconds(1.5f);
        }

        StartCoroutine(RunCountdown2());
    }

    /// <summary>
    /// Second half of the opening: gems fly onto the board, the move counter runs, PvE obstacles
    /// appear, the ready and go effects play, and special gems are allowed. Play starts only in the
    /// start tutorial's callback, which sets the state, starts the match clock and the timer, and
    /// begins the hint loop.
    /// </summary>
    IEnumerator RunCountdown2()
    {
        // 플라잉 아이템 연출
        float fMaxPlayingTime = 0.8f;
        float fMinRandomRange = 0.1f;
        // Random flight times are drawn from 0.1 to 0.7 s. The whole effect fits in
        // fMaxPlayingTime, 0.8 s.
        float fMaxRandomRange = fMaxPlayingTime - fMinRandomRange;
        Singleton<AudioManager>.Instance.GemFlyInAudio();

        for (int i = 0; i < _nodes.Count; i++)
        {
            // 랜덤하게 FlyingItem을 시작시키고..
            // 해당 Item을 숨기는 시점까지 FlyingItem을 이동시킨다.

            Item item = _nodes[i].item;
            if (item != null)
            {
                GameObject goFlyingItem = SproutObjectPool.Get(0);

                SpriteRenderer ItemSR = goFlyingItem.GetComponent<SpriteRenderer>();
                ItemSR.sprite = item.GetComponent<SpriteRenderer>().sprite;

                // With a draw r, the gem starts at alpha 1 - r, waits 0.8 - 0.8r/0.7 s, then moves
                // for r s. Take r = 0.35: fly time 0.4, delay 0.4, landing at 0.75 s. Landing time
                // is 0.8 - 0.143r, so every gem lands before the 0.8 s wait ends.
                float fRandomTime = UnityRandom.Range(fMinRandomRange, fMaxRandomRange);

                // The flying copy sits 25 units in front of the board item and borrows its sprite,
                // so the real item stays in place.
                goFlyingItem.transform.position = item.transform.position - Vector3.forward * 25f;
                goFlyingItem.transform.localScale = Vector3.one;
                ItemSR.DOFade(1f - fRandomTime, 0f);

                float fNewFlyTime = fMaxPlayingTime * fRandomTime / fMaxRandomRange;
                float fNewDelayTime = fMaxPlayingTime - fNewFlyTime;

                LeanTween.move(goFlyingItem, _nodes[i].itemPosition, fRandomTime)
                    .setDelay(fNewDelayTime)
                    .setOnComplete(() => {
                        item.PlayBounce();
                        SproutObjectPool.Release(goFlyingItem);
                    });

                ItemSR.DOFade(1f, fNewFlyTime);
            }
        }

        yield return new WaitForSeconds(fMaxPlayingTime);

        UIController.Instance.RunMoves();


        yield return new WaitForSeconds(0.5f);

        // PvE obstacles are placed only after the gems have landed and the move counter has run.
        if (PlayManager.IsPvE)
        {
            GenerateObstacles();
        }

        Singleton<AudioManager>.Instance.VOReadyAudio();

        fxReady.SetActive(true);
        UIController.ActivateMinimap();
        yield return new WaitForSeconds(1.3f);

        Singleton<AudioManager>.Instance.VOGoAudio();
        fxMatchStart.SetActive(true);

        yield return new WaitForSeconds(1f);

        // Until this point DestroyMatches makes no special gems from matches.
        Singleton<Configure>.Instance.noSpecialGem = false;

        // OPENING_POPUP keeps CheckHint and SyncBoard idle while the start tutorial may be open.
        SetState(GAME_STATE.OPENING_POPUP);
        FTUEPopup.Open(FTUEStepGroup.Start, success =>
        {
            SetState(GAME_STATE.WAITING_USER_SWAP);

            // The match clock in Update starts from this moment, after the countdown and tutorial,
            // not from scene load.
            PlayManager.MatchStartSec = Time.realtimeSinceStartup;
            PlayManager.MatchDuration = 0f;

            UIController.Instance.StartTimerUpdate();

            if (PlayManager.IsSeeSawDuel)
            {
                OpponentStage.Instance.StartPlay();
            }

            StartCoroutine("CheckHint");
        });
    }
    
    /// <summary>
    /// Fades HP blocks and items out over 0.5 s and destroys or releases them when their fades
    /// finish. Obstacles are released at once. The coroutine itself ends right after starting the
    /// fades, so a caller that yields on it does not wait for them.
    /// </summary>
    IEnumerator RunClearBoard()
    {
        yield return new WaitForSeconds(0.1f);

        for (int i = 0; i < _nodes.Count; i++)
        {
			HPBlock hp = _nodes[i].hp;
			if (hp != null) {
				SpriteRenderer sr = hp.GetComponent<SpriteRenderer> ();
				sr.DOFade (0, 0.5f).OnComplete (() => {
					Destroy (hp.gameObject);
				});
			}

            if (_nodes[i].obstacle != null)
            {
                _nodes[i].obstacle.Release();
                _nodes[i].obstacle = null;
            }

            Item item = _nodes[i].item;

            if (item != null)
			{
				SpriteRenderer sr = item.GetComponent<SpriteRenderer> ();
				sr.DOFade (0, 0.5f).OnComplete(() => {
					item.ReleaseItem();
				});

				if (item.obstacle != null) {
					item.obstacle.Release ();
					item.obstacle = null;
				}
            }
        }
    }


    /// <summary>
    /// Stops every coroutine on this component and clears all LeanTween and DOTween tweens in the
    /// scene, not only the board's. It then removes HP blocks, obstacles and items at once, with no
    /// fades.
    /// </summary>
    public void ForceClearBoard()
    {
        StopAllCoroutines();
        LeanTween.cancelAll();
        DOTween.Clear();

        for (int i = 0; i < _nodes.Count; i++)
        {
            HPBlock hp = _nodes[i].hp;
            if (hp != null)
            {
                Destroy(hp.gameObject);
            }

            if (_nodes[i].obstacle != null)
            {
                _nodes[i].obstacle.Release();
                _nodes[i].obstacle = null;
            }

            Item item = _nodes[i].item;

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
    /// Puts the grid's centre at the origin, then moves it down one unit. With 9 columns and 9
    /// rows: x = -(8 * 0.96 / 2) = -3.84, y = 3.84 - 1 = 2.84.
    /// </summary>
    Vector3 CalculateFirstNodePosition()
    {
        float nodeWidth = NodeSize();
        float nodeHeight = NodeSize();

        Vector3 balanceOffset = new Vector3(0, -1, 0);
        Vector3 position = new Vector3(-((Node.MAX_COL - 1) * nodeWidth / 2), (Node.MAX_ROW - 1) * nodeHeight / 2, 0);

        return position + balanceOffset;
    }

    /// <summary>
    /// Cell size in board units, used both for spacing and for the offsets of new items.
    /// </summary>
    public float NodeSize()
    {
        return 0.96f;
    }

    /// <summary>
    /// Columns go right and rows go down from the cached corner, so row 0 is the top. With the 9x9
    /// corner above, node (2, 3) sits at x = -3.84 + 3 * 0.96 = -0.96 and y = 2.84 - 2 * 0.96 =
    /// 0.92.
    /// </summary>
    public Vector3 NodeLocalPosition(int i, int j)
    {
        float nodeWidth = NodeSize();
        float nodeHeight = NodeSize();

        if (_firstNodePosition == Vector3.zero)
        {
            _firstNodePosition = CalculateFirstNodePosition();
        }

        float x = _firstNodePosition.x + j * nodeWidth;
        float y = _firstNodePosition.y - i * nodeHeight;

        return new Vector3(x, y, 0);
    }

    /// <summary>
    /// Row-major index: with 9 columns, (2, 3) gives 21. It matches the order in which
    /// GenerateBoard filled _nodes.
    /// </summary>
    public int NodeOrder(int i, int j)
    {
        return i * Node.MAX_COL + j;
    }

    /// <summary>
    /// No bounds check: an order outside _nodes throws ArgumentOutOfRangeException from the list.
    /// </summary>
    public Node GetNode(int order)
    {
        return _nodes[order];
    }

    /// <summary>
    /// Returns null for coordinates off the grid. Neighbour setup and the hint patterns use this to
    /// probe past the edges safely.
    /// </summary>
    public Node GetNode(int row, int column)
    {
        return (row >= 0 && row < Node.MAX_ROW && column >= 0 && column < Node.MAX_COL) ? _nodes[row * Node.MAX_COL + column] : null;
    }

    Vector3 ColumnFirstItemPosition(int i, int j)
    {
        Node node = GetNode(i, j);
        if (node != null)
        {
            if (node.IsTop)
            {
                return node.itemPosition;
            }
            else
            {
                return ColumnFirstItemPosition(i + 1, j);
            }
        }

        return Vector3.zero;
    }

    

    /// <summary>
    /// Refreshes the sprite mask only when the component was found in OnInit.
    /// </summary>
    public void UpdateMask()
    {
        if (_spriteMask != null)
        {
            _spriteMask.updateSprites();
        }
    }

    /// <summary>
    /// Used on the starting board: every normal gem inside a found match is recolored through
    /// GenerateColor, then the board is checked again. It ends only when a full GetMatches scan
    /// finds no group.
    /// </summary>
    void GenerateNoMatches()
    {
        List<List<Item>> matchItems = GetMatches(FIND_DIRECTION.NONE);
        do
        {
            for (int i = 0; i < matchItems.Count; i++)
            {
                for(int k = 0; k < matchItems[i].Count; k++)
                {
                    if (matchItems[i][k] != null && matchItems[i][k].IsNormalGem())
                    {
                        matchItems[i][k].GenerateColor(matchItems[i][k].type);
                    }
                }
            }
            matchItems = GetMatches(FIND_DIRECTION.NONE);
        }
        while (matchItems.Count > 0);
    }
    

    /// <summary>
    /// Asks every node for its match in the given direction and keeps the results holding at least
    /// `matches` items. A node that reports null is skipped.
    /// </summary>
    public List<List<Item>> GetMatches(FIND_DIRECTION direction = FIND_DIRECTION.NONE, int matches = 3)
    {
        List<List<Item>> matchItems = new List<List<Item>>();

        for (int i = 0; i < Node.MAX_ROW; i++)
        {
            for (int j = 0; j < Node.MAX_COL; j++)
            {
                Node node = GetNode(i, j);
                if (node == null) continue;

                List<Item> checkItems = node.FindMatches(direction, matches);
                if(checkItems == null) { continue; }

                if (checkItems.Count >= matches)
                {
                    matchItems.Add(checkItems);
                }
            }
        }
        
        return matchItems;
    }

    /// <summary>
    /// Boulders and seeds sitting on a column's bottom node get DestroyOnBottom. Other items there
    /// are left alone.
    /// </summary>
    void DestroyItemsOnBottom()
    {
        for (int i = 0; i < _nodesOnBottom.Count; i++)
        {
            Item CheckItem = _nodesOnBottom[i].item;
            if (CheckItem == null)
            {
                continue;
            }

            if (CheckItem.type == ITEM_TYPE.OBSTACLE_BOULDER || CheckItem.type == ITEM_TYPE.OBSTACLE_SEED)
            {
                CheckItem.DestroyOnBottom();
            }
        }
    }

    /// <summary>
    /// Every item on a queued fire node gets DestroyOnFire. The queue is then cleared, so each fire
    /// acts once per queueing at the end of a turn.
    /// </summary>
    void DestroyItemsOnFire()
    {
        for (int i = 0; i < _nodesOnFire.Count; i++)
        {
            Item CheckItem = _nodesOnFire[i].item;
            if (CheckItem == null)
            {
                continue;
            }

            CheckItem.DestroyOnFire();
        }

        _nodesOnFire.Clear();
    }

    /// <summary>
    /// Once the finale has begun this does nothing. Otherwise each call starts its own
    /// DestroyMatches, and several can run at once, counted by matching.
    /// </summary>
    public void FindMatches(OnDestroyMatchEnd destroyMatchEnd = null)
    {
        if (_isFinaleMatches)
        {
            return;
        }

        StartCoroutine(DestroyMatches(destroyMatchEnd));
    }

    /// <summary>
    /// Main cascade loop. It destroys every current match, adjacent obstacles and items that are
    /// due, waits for the destroy and drop counters, refills through Drop and Move, and repeats
    /// until a pass destroys nothing. The last run to finish then does the turn work: zapped
    /// countdowns, sending state, moves, obstacle actions, win or loss checks, hints and popups.
    /// </summary>
    IEnumerator DestroyMatches(OnDestroyMatchEnd destroyMatchEnd = null)
    {
        // Raised on entry and lowered at the end. Only the run that takes it from 1 to 0 counts
        // the swap.
        matching++;

        CancelHint();

        while (true)
        {
            List<List<Item>> rowCombine = GetMatches(FIND_DIRECTION.NONE);

            // Orders groups by size, largest first, so 5-gem and 4-gem groups pick their special
            // gem before smaller ones. List.Sort is unstable, so groups of equal size keep no
            // fixed order.
            System.Comparison<List<Item>> ComparePriority = (item1, item2) =>
            {
                if (item1.Count == item2.Count)
                {
                    return 0;
                }
                else if (item1.Count > item2.Count)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            };

            rowCombine.Sort(ComparePriority);

            for (int i = 0; i < rowCombine.Count; i++)
            {
                // Special gems are chosen by group size, and the first two tests also check how
                // many groups were found (rowCombine.Count). A 3-group with more than three groups
                // tries a bomb from the row matches. A 4-group with more than four groups tries a
                // bomb and falls back to a sweep. Any other 4-group becomes a sweep, and 5 or more
                // a rainbow.
                if(Configure.Instance.noSpecialGem == false)
                {
                    if (rowCombine[i].Count == 3 && rowCombine.Count > 3)
                    {
                        SetBombCombine(GetMatches(FIND_DIRECTION.ROW));
                    }
                    else if (rowCombine[i].Count == 4 && rowCombine.Count > 4)
                    {
                        if (SetBombCombine(GetMatches(FIND_DIRECTION.ROW)) == false)
                        {
                            SetSweepCombine(rowCombine[i]);
                        }
                    }
                    else if (rowCombine[i].Count == 4)
                    {
                        SetSweepCombine(rowCombine[i]);
                    }
                    else if (rowCombine[i].Count >= 5)
                    {
                        SetRainbowCombine(rowCombine[i]);
                    }
                }

                // Only the DestroyItem result of the group's last item decides whether this group
                // adds to the combo.
                bool bRet = false;

                for (int k = 0; k < rowCombine[i].Count; k++)
                {
                    AddAdjacentItem(rowCombine[i][k]);
                    bRet = rowCombine[i][k].DestroyItem();
                }

                if (bRet)
                {
                    _comboCount++;
                }
            }


            // Order matters: neighbours of this pass's matches are cleared first, then bottom
            // boulders and seeds, then fire nodes queued by the previous turn.
            DestroyAdjacentItems();
            DestroyItemsOnBottom();
            DestroyItemsOnFire();

            // If anything is being destroyed, the loop waits for it, drops items straight down,
            // waits, moves items sideways, waits again, then scans for new matches. The 0.1 s
            // polling ends only when the counters reach zero.
            if (destroyingItems > 0)
            {
                while (destroyingItems > 0)
                {
                    yield return new WaitForSeconds(0.1f);
                }
                yield return new WaitForEndOfFrame();

                Drop();

                while (droppingItems > 0)
                {
                    yield return new WaitForSeconds(0.1f);
                }

                Move();

                while (droppingItems > 0)
                {
                    yield return new WaitForSeconds(0.1f);
                }

                yield return new WaitForEndOfFrame();

                dropTime++;
            }
            else
            {
                // Combo bonus in SeeSaw play: each group beyond the first adds comboBunus. With
                // _sendDamage 100, three groups and comboBunus 0.1, the damage becomes 100 * 1.2 =
                // 120, truncated to int.
                if(PlayManager.IsSeeSawPlay && _sendDamage > 0)
                {
                    if(_comboCount > 1)
                    {
                        _sendDamage = (int)(_sendDamage * (1f + (_comboCount - 1) * Configure.Instance.comboBunus));
                    }
                }

                _comboCount = 0;
                break;
            }
        }

        // Objective gems still in flight must land before the attack popup is sent and the turn is
        // closed.
        while (flyingItems > 0)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (attackItems > 0)
        {
            AttackPopup.Sending(zapGemsList);
            zapGemsList.Clear();
            attackItems = 0;
        }

        yield return new WaitForEndOfFrame();

        // Runs that overlapped this one just step matching down. Only the last one goes on to the
        // turn work.
        if (matching > 1)
        {
            matching--;
        }
        else
        {
            matching--;
            // The work below happens only when a local swap is pending. Zapped gems count down
            // without matching when fires are on the board.
            if (SwapTransaction.activeLocalTx > 0)
            {
                if (_obstacleFires.Count > 0)
                {
                    CheckUserSwap(false, 1);
                }
                else
                {
                    CheckUserSwap(true, 1);
                }

                SwapTransaction.activeLocalTx--;

                if(PlayManager.IsSeeSawPlay)
                {
                    // The state sent uses moves minus one, floored at zero: 1 move sends 0, and 0
                    // also sends 0. The damage gathered is then cleared for the next swap.
                    NetworkSender.SendPlayerState(_localChar.CurrentScore
                        , _localChar.CurrentMoves <= 0 ? 0 : _localChar.CurrentMoves - 1
                        , _sendDamage);
                    _sendDamage = 0;
                }

                if (PlayManager.LimitType == LIMIT_TYPE.TURN)
                {
                    if (PlayManager.MovesLeft > 0)
                    {
                        PlayManager.MovesLeft--;
                    }
                    
                    UIController.Instance.UpdateMoves();
                }

                // Swaps with no HP block hit are counted only in SeeSaw modes and only while
                // blocks remain. A drop in _remainATK since the last swap resets the run.
                ++swapSuccessCnt;
                if(PlayManager.IsSeeSawDuel || PlayManager.IsSeeSawPlay || PlayManager.IsSeeSawSingle)
                {
                    if(_remainATK > 0)
                    {
                        if(_remainATK == _lastSwapRemainATK)
                        {
                            ++swapWithoutATKCnt;
                        }
                        else
                        {
                            swapWithoutATKCnt = 0;
                        }

                        _lastSwapRemainATK = _remainATK;
                    }
                    else
                    {
                        swapWithoutATKCnt = 0;
                    }
                }

                // Weeds spread only when the swap removed no weed. _lastCleanWeed stays true until
                // reset through the LastCleanWeed setter.
                if (_obstacleWildWeeds.Count > 0 && _lastCleanWeed == false)
                {
                    GenerateNearWildGrowth();
                }

                yield return new WaitForSeconds(0.1f);

                // Works on a copy, because storms and insects can create or move obstacles, which
                // changes _obstacles during the loop.
                List<Obstacle> moveObs = new List<Obstacle>(_obstacles);
                for (int i = 0; i < moveObs.Count; i++)
                {
                    if (moveObs[i].type == ITEM_TYPE.OBSTACLE_STORM)
                    {
                        GenerateObstacleStorm(moveObs[i].node.itemPosition);
                    }
                    else if (moveObs[i].type == ITEM_TYPE.OBSTACLE_BLIGHT_INSECT)
                    {
                        GenerateObstacleInsect(moveObs[i].item.node);
                    }
                }

                yield return new WaitForSeconds(0.1f);

                for (int i = 0; i < _obstacleFires.Count; i++)
                {
                    _nodesOnFire.Add(_obstacleFires[i].node);
                }

                // With fires on the board, their nodes are queued and a fresh DestroyMatches
                // starts. This run stops here, so the rest (hint, popups, lock release) happens in
                // that new run, which sees activeLocalTx already lowered.
                if (_obstacleFires.Count > 0)
                {
                    FindMatches();
                    yield break;
                }
            }

            // Once dropTime passes the threshold, every settled cascade that ends in the waiting
            // state shows the popup.
            if (dropTime >= Configure.Instance.encouragingPopup && state == GAME_STATE.WAITING_USER_SWAP)
            {
                ShowInspiringPopup();
            }

            yield return new WaitForSeconds(0.2f);

            // Opponent obstacles queued during the cascade are placed before the swap lock is
            // released.
            GenerateRandomObstacles();

            SwapLock.Local = false;

            // Turn-limited levels outside SeeSaw play end here: completing the level sends a local
            // win, and running out of moves sends the opponent's win.
            if (PlayManager.LimitType == LIMIT_TYPE.TURN && PlayManager.IsSeeSawPlay == false && state != GAME_STATE.GAME_OVER)
            {
                if (IsLevelCompleted() == true)
                {
                    StartCoroutine("RunSendLocalWin");
                }
                else if (PlayManager.MovesLeft <= 0)
                {
                    StartCoroutine("RunSendOppWin");
                }
            }

            if (state == GAME_STATE.WAITING_USER_SWAP)
            {
                StartCoroutine("CheckHint");
            }

            SendColorScore();

            // In SeeSaw play a fresh attack layout is built once every block has been cleared.
            if (PlayManager.IsSeeSawPlay)
            {
                ReGenerateHpLayer();
            }

            // OPENING_POPUP holds input while the match tutorial may be open; its callback
            // restores waiting.
            SetState(GAME_STATE.OPENING_POPUP);

            FTUEPopup.Open(FTUEStepGroup.Match, success => SetState(GAME_STATE.WAITING_USER_SWAP));

            // Threshold of swaps without hits before the blight popup: _remainATK /
            // continuousWithoutBlightTile + 3, in integer division. With 10 blocks left and a
            // setting of 5: 10 / 5 + 3 = 5 swaps.
            int bombFlawlessCount = _remainATK / Configure.Instance.continuousWithoutBlightTile + 3;

            if (swapWithoutATKCnt >= bombFlawlessCount)
            {
                BasePopup<BlightTilePopup>.Open();
                swapWithoutATKCnt = 0;
            }
        }
    }

	/// <summary>
	/// Runs once per counted swap. Any poison on the board adds 100 dot damage. Every zapped gem
	/// hears about the swap, and the last gem that reaches zero with nCount is flagged as broken. A
	/// broken gem also stops the hint and makes this return true; RunNoMatches then skips its own
	/// FindMatches.
	/// </summary>
	bool CheckUserSwap(bool findMatch, int nCount)
    {
        if(_obstaclePoisonCount > 0)
        {
            UIController.Instance.AddDotDamage(100);
        }

        Item hasBroken = null;
        for (int i = 0; i < _zappedItems.Count; i++)
        {
            if (_zappedItems[i].IsZeroItem(nCount))
            {
                hasBroken = _zappedItems[i];
            }
        }

        for (int i = 0; i < _zappedItems.Count; i++)
        {
            _zappedItems[i].PlayUserSwap(findMatch, nCount, (hasBroken == _zappedItems[i]) ? true : false);
        }

        if (hasBroken != null)
        {
            CancelHint();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Order matters: items first claim their landing nodes, then new items fill the empty top
    /// nodes, and only then does every item animate toward its node.
    /// </summary>
    void Drop()
    {
        SetDropTargets();
        GenerateNewItems();
        DropItems();
    }

    /// <summary>
    /// Scans each column from the bottom up, so lower items move first and free room for the items
    /// above. A movable item with a passable node below falls to the deepest empty node it can
    /// store in, and stops at a node it cannot pass or at an immovable item. With rows 5 to 7 empty
    /// under an item at row 4, the target moves 5, 6, 7, and the item lands on row 7.
    /// </summary>
    void SetDropTargets()
    {
        for (int i = 0; i < Node.MAX_COL; i++)
        {
            for (int j = Node.MAX_ROW - 1; j >= 0; j--)
            {
                Node node = GetNode(j, i);

                if (node == null) { continue; }

                Item item = node.item;
                if (item == null || !ItemDef.Movable(item)) { continue; }

                Node targetNode = node.Bottom;
                if (targetNode == null || !targetNode.CanGoThrough) { continue; }

                // Check if target is available, if not, trying alternates
                if (targetNode.item == null)
                {
                    // The falling item drops any swap it had pending before it is reassigned.
                    item.CancelSwap();

                    // The search starts two rows down because the row directly below is already
                    // the first candidate.
                    for (int idx = j + 2; idx < Node.MAX_ROW; idx++)
                    {
                        if (GetNode(idx, i) != null)
                        {
                            if (GetNode(idx, i).item == null && GetNode(idx, i).CanStoreItem)
                            {
                                targetNode = GetNode(idx, i);
                            }

                            if (!GetNode(idx, i).CanGoThrough)
                            {
                                break;
                            }

                            if (GetNode(idx, i).item != null && !ItemDef.Movable(GetNode(idx, i).item))
                            {
                                break;
                            }
                        }
                    }
                }

                // The node links change here, but nothing moves on screen until DropItems runs.
                if (targetNode.item == null && targetNode.CanStoreItem)
                {
                    targetNode.item = item;
                    item.SetNode(targetNode);
                    node.item = null;
                }
            }
        }
    }

    /// <summary>
    /// Fills each empty node that can generate an item. Each new item starts above its own node by
    /// (deepest empty row - leading PASS_THROUGH rows + 1) cells, so a column's new items keep
    /// their spacing as they fall in. Take empty rows 0 to 2 and no pass-through: each new item
    /// starts 3 cells above its node.
    /// </summary>
    void GenerateNewItems()
    {
        for (int j = 0; j < Node.MAX_COL; j++)
        {
            int maxDepth = -1;
            Vector3 firstItemPosition = Vector3.zero;
            for (int i = Node.MAX_ROW - 1; i >= 0; i--)
            {
                Node node = GetNode(i, j);

                if (node == null) continue;
                if(node.item == null && node.CanGenerateNewItem())
                {
                    // Scanning bottom-up, the first empty node found is the deepest, so maxDepth
                    // is fixed for the column after its first hit.
                    if (i > maxDepth)
                    {
                        maxDepth = i;
                    }

                    // Counts PASS_THROUGH tiles from the top row down to the first other tile,
                    // which moves the entry point down by that many cells.
                    int passThroughDepth = 0;
                    for (int idx = 0; idx < Node.MAX_ROW; idx++)
                    {
                        Node checkNode = GetNode(idx, j);
                        if (checkNode != null && checkNode.tile != null && checkNode.tile.type == TILE_TYPE.PASS_THROUGH)
                        {
                            passThroughDepth++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    firstItemPosition = node.itemPosition + Vector3.up * (maxDepth - passThroughDepth + 1) * NodeSize();

                    GenerateNewItem(node, firstItemPosition);
                }
            }
        }
    }

    /// <summary>
    /// Creates one item on an empty node and places it at itemPos so it can fall. Queued abilities
    /// come first: index 1 gives ABILITY2, 2 gives ABILITY3, and anything else ABILITY1. Otherwise
    /// the power-up controller supplies a random type.
    /// </summary>
    void GenerateNewItem(Node newNode, Vector3 itemPos)
    {
        if(_queueAbilities.Count > 0)
        {
            ITEM_TYPE typeAbility = ITEM_TYPE.GEM_ABILITY1;
            if(_queueAbilities[0] == 1)
            {
                typeAbility = ITEM_TYPE.GEM_ABILITY2;
            }else if(_queueAbilities[0] == 2)
            {
                typeAbility = ITEM_TYPE.GEM_ABILITY3;
            }

            newNode.ChangeAbility(typeAbility);
            _queueAbilities.RemoveAt(0);

            FTUEPopup.Open(FTUEStepGroup.AbilityDrop, success => { });
        }
        else
        {
            ITEM_TYPE newItemType = PowerUpController.Instance.GetRandomItem();
            newNode.GenerateItem(newItemType);
        }

        // In a duel after the local moves run out, a new normal gem may become a time-consumer
        // obstacle. The test is RandomRange(0, 100) < 100 * PVPTimerGemProb, so 0.05 accepts draws
        // below 5. Because of the short-circuit, the shared generator is drawn only when the
        // earlier conditions hold.
        if (PlayManager.IsSeeSawDuel 
            && _localChar.CurrentMoves <= 0
            && ItemDef.IsNormal(newNode.item.type)
            && RandomRange(0, 100) < (100f * Configure.Instance.PVPTimerGemProb))
        {
            newNode.ChangeItem(ITEM_TYPE.OBSTACLE_TIME_CONSUMER);
        }

        Item item = newNode.item;
        if(item != null)
        {
            item.transform.position = itemPos;
        }
    }

    /// <summary>
    /// Starts Drop on every item, bottom row first in each column, so items already in place can
    /// also settle.
    /// </summary>
    void DropItems()
    {
        for (int j = 0; j < Node.MAX_COL; j++)
        {
            for (int i = Node.MAX_ROW - 1; i >= 0; i--)
            {
                Node node = GetNode(i, j);
                if (node.item != null)
                {
                    node.item.Drop();
                }
            }
        }
    }

    // Dual Move
    // --  #  - -  #  --
    // --  *  - -  *  --
    // --  *  - -  *  --

    // Single Move
    // --  #  --
    // --  *  --
    // --  *  --
    List<Node> GetMoveSourceNode()
    {
        // Scanning from the bottom row up and from left to right, it finds the first empty
        // storable node that has a source node. It returns that source, plus the second-level
        // source when that differs. The list is empty when no such node exists.
        List<Node> sourceNodes = new List<Node>();

        for (int i = Node.MAX_ROW - 1; i >= 0; i--)
        {
            for (int j = 0; j < Node.MAX_COL; j++)
            {
                Node node = GetNode(i, j);

                if (node == null) continue;
                if(node.item == null && node.CanStoreItem)
                {
                    Node sourceNode = node.GetSourceNode(1);
                    if (sourceNode != null)
                    {
                        sourceNodes.Add(sourceNode);

                        Node secondSourceNode = node.GetSourceNode(2);
                        if (sourceNode != secondSourceNode)
                        {
                            sourceNodes.Add(secondSourceNode);
                        }

                        return sourceNodes;
                    }
                }
            }
        }

        return sourceNodes;
    }

    /// <summary>
    /// Refills gaps that straight drops cannot reach by taking items from source nodes along move
    /// paths. It first takes nodes in the centre column under the sources, then nodes to the left
    /// and right. Empty sources are chained back to their own sources or given new items, and each
    /// item gets its dropPath. It then calls itself again until no source is found, and the last
    /// call starts MoveItems.
    /// </summary>
    void Move()
    {
        _moveNodes.Clear();
        List<Node> sourceNodes = GetMoveSourceNode();
        if (sourceNodes.Count == 0)
        {
            StartCoroutine(MoveItems());
            return;
        }

        List<Node> needMoveDownNode = new List<Node>();
        List<Node> listA = new List<Node>();
        List<Node> listB = new List<Node>();
        Stack<Node> tempStack = new Stack<Node>();

        int centerColumn = 0;
        int centerRow = 0;

        // The centre is the source column, or the integer midpoint of two sources: columns 2 and 6
        // give 4. The row is always taken from the first source.
        if (sourceNodes.Count == 1)
        {
            centerColumn = sourceNodes[0].j;
            centerRow = sourceNodes[0].i;
        }
        else
        {
            centerColumn = (sourceNodes[0].j + sourceNodes[1].j) / 2;
            centerRow = sourceNodes[0].i;
        }
        
        
        // Nodes in the centre column below the source row are filled only when their own first
        // source is one of the chosen sources.
        for (int i = Node.MAX_ROW - 1;  i > centerRow; i--)
        {
            Node targetNode = GetNode(i, centerColumn);

            if (targetNode == null)
            {
                Debug.LogFormat("{0}, {1}", i, centerColumn);
                if (sourceNodes.Count > 1)
                {
                    Debug.LogFormat("SourceNodes[0] ({0} {1}) SoruceNodes[1] ({2} {3})", sourceNodes[0].i, sourceNodes[0].j, sourceNodes[1].i, sourceNodes[1].j);
                }
                else
                {
                    Debug.LogFormat("SourceNodes[0] ({0} {1})", sourceNodes[0].i, sourceNodes[0].j);
                }
            }

            if (targetNode.item == null && targetNode.CanStoreItem)
            {
                Node srcNode = targetNode.GetSourceNode(1);
                if (sourceNodes.Contains(srcNode))
                {
                    targetNode.sourceNode = srcNode;
                    targetNode.sourcePath = targetNode.GetMovePath(1);

                    needMoveDownNode.Add(targetNode);
                }
            }
        }

        // Left side, scanned column by column away from the centre. When a node is added in a
        // different column from listA's last entry, that entry moves onto tempStack. Those entries
        // return to the end of the list below in reverse order of pushing.
        for (int j = centerColumn - 1; j >= 0; j--)
        {
            for (int i = Node.MAX_ROW - 1; i >= 0; i--)
            {
                Node node = GetNode(i, j);

                if (node.item == null && node.CanStoreItem)
                {
                    Node source = node.GetSourceNode(1);
                    if (sourceNodes.Contains(source))
                    {
                        node.sourceNode = source;
                        node.sourcePath = node.GetMovePath(1);

                        if (listA.Count > 0)
                        {
                            Node lastOne = listA[listA.Count - 1];
                            if (lastOne.j != node.j)
                            {
                                listA.Remove(lastOne);
                                tempStack.Push(lastOne);
                            }
                        }

                        listA.Add(node);
                    }
                }
            }
        }

        while (tempStack.Count > 0)
        {
            listA.Add(tempStack.Pop());
        }

        // Same as the left side, for the columns right of the centre, going outward.
        for (int j = centerColumn + 1; j < Node.MAX_COL; j++)
        {
            for (int i = Node.MAX_ROW - 1; i >= 0; i--)
            {
                Node node = GetNode(i, j);
                if (node.item == null && node.CanStoreItem)
                {
                    Node source = node.GetSourceNode(1);
                    if (sourceNodes.Contains(source))
                    {
                        node.sourceNode = source;
                        node.sourcePath = node.GetMovePath(1);

                        if (listB.Count > 0)
                        {
                            Node lastOne = listB[listB.Count - 1];
                            if (lastOne.j != node.j)
                            {
                                listB.Remove(lastOne);
                                tempStack.Push(lastOne);
                            }
                        }

                        listB.Add(node);
                    }
                }
            }
        }

        while (tempStack.Count > 0)
        {
            listB.Add(tempStack.Pop());
        }

        // Move order: the centre column first, then the left side, then the right side.
        _moveNodes.AddRange(needMoveDownNode);
        _moveNodes.AddRange(listA);
        _moveNodes.AddRange(listB);

        List<Node> disableNodes = new List<Node>();
        List<Node> topNodes = new List<Node>();
        for (int i = 0; i < sourceNodes.Count; i++)
        {
            if (sourceNodes[i].IsTop)
            {
                topNodes.Add(sourceNodes[i]);
            }
        }

        for (int i = 0; i < _moveNodes.Count; i++)
        {
            Node node = _moveNodes[i];
            Node srcNode = node.sourceNode;

            // If the source is already empty, the path is extended through the source's own
            // source. That source gets a new item from one cell above if it too is empty. A node
            // whose source has no source of its own is dropped from the move.
            if (srcNode.item == null)
            {
                Node anotherSrcNode = srcNode.GetSourceNode(1);

                if (anotherSrcNode != null)
                {
                    if (anotherSrcNode != srcNode)
                    {
                        List<Node> anotherPath = srcNode.GetMovePath(1);
                        node.AddSourcePath(anotherPath);

                        srcNode = anotherSrcNode;
                    }

                    if (anotherSrcNode.item == null)
                    {
                        Vector3 firstItemPosition = anotherSrcNode.itemPosition + Vector3.up * NodeSize();
                        GenerateNewItem(anotherSrcNode, firstItemPosition);
                    }
                }
                else if (anotherSrcNode == null)
                {
                    disableNodes.Add(node);
                    continue;
                }
            }

            // The item changes node here, and its dropPath records the full route that it animates
            // along later.
            node.item = srcNode.item;
            srcNode.item.SetNode(node);

            srcNode.item = null;

            node.item.dropPath = node.GetSourcePath();
        }

        // Top-row sources left empty by the move get a new item that drops one cell, from just
        // above straight into place.
        for (int i = 0; i < topNodes.Count; i++)
        {
            if (topNodes[i].item == null)
            {
                Vector3 firstItemPosition = topNodes[i].itemPosition + Vector3.up * NodeSize();
                GenerateNewItem(topNodes[i], firstItemPosition);

                Item CheckItem = topNodes[i].item;

                CheckItem.dropPath = new List<Vector3>()
                {
                    firstItemPosition,
                    topNodes[i].itemPosition
                };

                _moveNodes.Add(topNodes[i]);
            }
        }

        for (int i = 0; i < disableNodes.Count; i++)
        {
            _moveNodes.Remove(disableNodes[i]);
        }

        List<Item> items = new List<Item>();
        for (int i = 0; i < _moveNodes.Count; i++)
        {
            items.Add(_moveNodes[i].item);
        }

        // These collect into _moveItems across the recursion; MoveItems drops all of them and then
        // clears the list.
        for (int i = 0; i < items.Count; i++)
        {
            _moveItems.Add(items[i]);
        }

        Move();
    }

    /// <summary>
    /// Drops the collected items from the lowest row upward, spaced dropTime / 3 apart; with
    /// dropTime 0.3 that is 0.1 s between items. It does nothing when the list is empty.
    /// </summary>
    IEnumerator MoveItems()
    {
        if (_moveItems.Count > 0)
        {
            System.Comparison<Item> ComparePriority = (item1, item2) =>
            {
                if (item1.node.i == item2.node.i)
                {
                    return 0;
                }
                else if (item1.node.i > item2.node.i)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            };

            _moveItems.Sort(ComparePriority);

            for (int i = 0; i < _moveItems.Count; i++)
            {
                _moveItems[i].Drop();
                yield return new WaitForSeconds(Configure.Instance.dropTime / 3f);
            }

            _moveItems.Clear();
        }
    }


    /// <summary>
    /// Looks for a row match that crosses a column match of 3 or more through one of its items,
    /// skipping items already due to become rainbows. The crossing item becomes a bomb of its
    /// color, and both groups get its position as destroyPos. The T checks differ only in the
    /// logged name: once a crossing column group exists, a bomb is made even when no T pattern
    /// matches. It returns false only when no crossing is found.
    /// </summary>
    public bool SetBombCombine(List<List<Item>> rowCombines)
    {
        if (rowCombines.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < rowCombines.Count; i++)
        {
            List<Item> row = rowCombines[i];
            for (int j = 0; j < row.Count; j++)
            {
                Item item = row[j];
                if (item != null && item.node != null)
                {
                    List<Item> columnCombines = item.node.FindMatches(FIND_DIRECTION.COLUMN, 3);
                    if (columnCombines.Count > 2)
                    {
                        if (item.next != ITEM_TYPE.GEM_RAINBOW)
                        {
                            Node upper = item.node.Top;
                            Node lower = item.node.Bottom;

							// Middle T: the crossing item has column partners directly above and
							// below it.
							if (upper != null && lower != null)
							{
								if (upper.item != null && lower.item != null)
								{
									if (columnCombines.Contains(upper.item) && columnCombines.Contains(lower.item))
									{
										print("T shape");

										item.next = ItemDef.GetBombGem(item.color);

										for (int k = 0; k < columnCombines.Count; k++)
										{
											columnCombines[k].destroyPos = item.transform.position;
										}
										for (int l = 0; l < row.Count; l++)
										{
											row[l].destroyPos = item.transform.position;
										}

										return true;
									}
								}

								// Top and bottom T: two column partners on one side, with row
								// partners on both the left and right of the crossing item.
								Node upperUpper = upper.Top;
								Node lowerLower = lower.Bottom;

								// T (top)
								if (upperUpper != null)
								{
									if (upper.item != null && upperUpper.item != null)
									{
										if (columnCombines.Contains(upper.item) && columnCombines.Contains(upperUpper.item))
										{
											Node leftNode = item.node.Left;
											Node rightNode = item.node.Right;

											if (leftNode != null && rightNode != null)
											{
												if (leftNode.item != null && rightNode.item != null)
												{
													if (row.Contains(leftNode.item) && row.Contains(rightNode.item))
													{
														print("T shape (top)");

														item.next = ItemDef.GetBombGem(item.color);

														for (int k = 0; k < columnCombines.Count; k++)
														{
															columnCombines[k].destroyPos = item.transform.position;
														}
														for (int l = 0; l < row.Count; l++)
														{
															row[l].destroyPos = item.transform.position;
														}

														return true;
													}
												}
											}

										}
									}
								}
								

								// T (bottom)
								if (lowerLower != null)
								{
									if (lower.item != null && lowerLower.item != null)
									{
										if (columnCombines.Contains(lower.item) && columnCombines.Contains(lowerLower.item))
										{
											Node leftNode = item.node.Left;
											Node rightNode = item.node.Right;

											if (leftNode != null && rightNode != null)
											{
												if (leftNode.item != null && rightNode.item != null)
												{
													if (row.Contains(leftNode.item) && row.Contains(rightNode.item))
													{
														print("T shape (bottom)");

														item.next = ItemDef.GetBombGem(item.color);

														for (int k = 0; k < columnCombines.Count; k++)
														{
															columnCombines[k].destroyPos = item.transform.position;
														}
														for (int l = 0; l < row.Count; l++)
														{
															row[l].destroyPos = item.transform.position;
														}

														return true;
													}
												}
											}
										}
									}
								}
							}

                            // L shape

                            print("L shape (bottom)");

                            item.next = ItemDef.GetBombGem(item.color);

                            for (int k = 0; k < columnCombines.Count; k++)
                            {
                                columnCombines[k].destroyPos = item.transform.position;
                            }
                            for (int l = 0; l < row.Count; l++)
                            {
                                row[l].destroyPos = item.transform.position;
                            }

                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// If an item in the group already has a pending special type, the group just flies to it.
    /// Otherwise the most recently dropped item becomes a line gem; on a tie the earlier one in the
    /// list stays. Its direction uses only the first other item in list order: an order difference
    /// of exactly 1 gives a column gem, any other a row gem. For a vertical group at orders 3, 12,
    /// 21, 30 with 21 chosen, the difference to 3 is 18, so it gives a row gem.
    /// </summary>
    public void SetSweepCombine(List<Item> combine)
    {
        Vector3 pos = Vector3.zero;
        bool bSweepCombine = false;
        for (int i = 0; i < combine.Count; i++)
        {
            if (combine[i].next != ITEM_TYPE.NONE)
            {
                bSweepCombine = true;
                pos = combine[i].transform.position;
                break;
            }
        }

        if (bSweepCombine == false)
        {
            Item changeOne = null;
            for (int i = 0; i < combine.Count; i++)
            {
                if (changeOne == null)
                {
                    changeOne = combine[i];
                    continue;
                }

                if (combine[i].lastDropTime > changeOne.lastDropTime)
                {
                    changeOne = combine[i];
                }
            }

            for (int i = 0; i < combine.Count; i++)
            {
                if (changeOne != combine[i])
                {
                    if (Mathf.Abs(changeOne.node.order - combine[i].node.order) == 1)
                    {
                        changeOne.next = ItemDef.GetColGem(changeOne.color);
                        pos = changeOne.transform.position;
                    }
                    else
                    {
                        changeOne.next = ItemDef.GetRowGem(changeOne.color);
                        pos = changeOne.transform.position;
                    }

                    break;
                }
            }
        }

        for (int i = 0; i < combine.Count; i++)
        {
            combine[i].destroyPos = pos;
        }
    }

    /// <summary>
    /// Sorts the group by node order. If a member already has a pending type, everything flies
    /// there. Otherwise the group's first node decides: a member directly right of it (a horizontal
    /// run) makes combine[2] the rainbow, the middle of orders 10 to 14. A member directly below it
    /// makes that first node the rainbow.
    /// </summary>
    public void SetRainbowCombine(List<Item> combine)
    {
        combine.Sort((item1, item2) =>
        {
            if (item1.node.order == item2.node.order)
            {
                return 0;
            }
            else if (item1.node.order > item2.node.order)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        });

        Vector3 pos = Vector3.zero;
        bool bRainbowCombine = false;
        for (int i = 0; i < combine.Count; i++)
        {
            if (combine[i].next != ITEM_TYPE.NONE)
            {
                bRainbowCombine = true;
                pos = combine[i].transform.position;
                break;
            }
        }

        if (bRainbowCombine == false)
        {
            Item changeOne = null;
            for (int i = 0; i < combine.Count; i++)
            {
                if (changeOne == null)
                {
                    changeOne = combine[i];
                    continue;
                }

                if (combine[i].node.order < changeOne.node.order)
                {
                    changeOne = combine[i];
                }
            }

            for (int i = 0; i < combine.Count; i++)
            {
                // Node references are tested as Unity objects, so a missing Right or Bottom
                // neighbour counts as false.
                if (changeOne.node.Right && combine[i].node.order == changeOne.node.Right.order)
                {
                    combine[2].next = ITEM_TYPE.GEM_RAINBOW;
                    pos = combine[2].transform.position;
                    break;
                }
                else if (changeOne.node.Bottom && combine[i].node.order == changeOne.node.Bottom.order)
                {
                    changeOne.next = ITEM_TYPE.GEM_RAINBOW;
                    pos = changeOne.transform.position;
                    break;
                }
            }
        }

        for (int i = 0; i < combine.Count; i++)
        {
            combine[i].destroyPos = pos;
        }
    }

    /// <summary>
    /// Registers an obstacle in _obstacles and in any list for its type. The first void on the
    /// board turns greyscale on and reloads every gem sprite after 1 s.
    /// </summary>
    public void AddObstacle(Obstacle obs)
    {
        if (obs.type == ITEM_TYPE.OBSTACLE_FIRE)
        {
            _obstacleFires.Add(obs);
        }
        else if (obs.type == ITEM_TYPE.OBSTACLE_WILDWEED)
        {
            _obstacleWildWeeds.Add(obs);
        }
        else if (obs.type == ITEM_TYPE.OBSTACLE_POISON)
        {
            _obstaclePoisonCount++;
        }
        else if(obs.type == ITEM_TYPE.OBSTACLE_VOID)
        {
            _obstacleVoidCount++;

            if (_obstacleVoidCount == 1)
            {
                Configure.IsGreyScale = true;
                StartCoroutine(RunGemSprite(1f));
            }
        }

        _obstacles.Add(obs);
    }

    /// <summary>
    /// The per-type bookkeeping is undone only if the obstacle was registered. Removing a weed
    /// stops spreading for the turn. Removing the last void turns greyscale off and reloads sprites
    /// at once.
    /// </summary>
    public void RemoveObstacle(Obstacle obs)
    {
        if (_obstacles.Remove(obs))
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
                _obstaclePoisonCount--;
            }
            else if(obs.type == ITEM_TYPE.OBSTACLE_VOID)
            {
                _obstacleVoidCount--;

                if(_obstacleVoidCount == 0)
                {
                    Configure.IsGreyScale = false;
                    StartCoroutine(RunGemSprite(0f));
                }
            }
        }
    }

    /// <summary>
    /// These register and unregister items with no duplicate check; List.Remove drops only the
    /// first matching entry.
    /// </summary>
    public void AddRainBow(Item item)
    {
        _rainbowItems.Add(item);
    }

    public void RemoveRainBow(Item item)
    {
        _rainbowItems.Remove(item);
    }

    public void AddAbility(Item item)
    {
        _abilities.Add(item);
    }

    public void RemoveAbility(Item item)
    {
        _abilities.Remove(item);
    }

    public void AddZap(Item item)
    {
        _zappedItems.Add(item);
    }

    public void RemoveZap(Item item)
    {
        _zappedItems.Remove(item);
    }

    /// <summary>
    /// Spreads wild weed by one cell. It gathers the four-way neighbours of every weed (a cell next
    /// to two weeds appears twice) and shuffles them with the shared generator. The first one that
    /// is not null, not an obstacle, has no obstacle on it or its node, and is not an ability is
    /// converted.
    /// </summary>
    public void GenerateNearWildGrowth()
    {
        if(_obstacleWildWeeds.Count == 0) { return; }

        List<Item> checkItems = new List<Item>();

        for(int i = 0; i < _obstacleWildWeeds.Count; i++)
        {
            checkItems.AddRange(_obstacleWildWeeds[i].item.node.ItemAround4);
        }

        Shuffle(checkItems);

        for (int i = 0; i < checkItems.Count; i++)
        {
            if (checkItems[i] == null || ItemDef.IsObstacle(checkItems[i].type) || checkItems[i].node.obstacle != null || checkItems[i].obstacle != null || ItemDef.IsAbility(checkItems[i])) { continue; }
            checkItems[i].node.ChangeToObstacle(ITEM_TYPE.OBSTACLE_WILDWEED);
            break;
        }
    }

    /// <summary>
    /// Puts back up to nCount HP blocks on empty layout cells. Cells whose layout value is non-zero
    /// but that have no block are shuffled with the shared generator. Each chosen cell gets a
    /// flying sprite that shrinks from 3x and moves forward over 0.2 s. The block and the raise in
    /// _remainATK happen only in the completion callback, so the count rises about 0.2 s later.
    /// </summary>
    void RestoreAttackLayouts(int nItemColor, int nCount)
    {
        if (_localChar.currentAttackLayouts == null)
        {
            return;
        }

        List<int> checkIdx = new List<int>();
        for (int i = 0; i < _localChar.currentAttackLayouts.Count; i++)
        {
            if (_localChar.currentAttackLayouts[i] == 0) { continue; }
            if (GetNode(i).hp != null) { continue; }
            checkIdx.Add(i);
        }

        Shuffle(checkIdx);

        for (int i = 0; i < nCount; i++)
        {
            if (i < checkIdx.Count)
            {
                Node addNode = _nodes[checkIdx[i]];

                GameObject flyingObj = SproutObjectPool.Get(1);
                if (flyingObj != null)
                {
                    flyingObj.transform.position = addNode.itemPosition - Vector3.forward * 2f;
                    flyingObj.transform.localScale = Vector3.one * 3f;
                    flyingObj.transform.DOScale(1f, 0.2f);

                    LeanTween.moveZ(flyingObj, 0, 0.2f)
                    .setOnComplete(() => {
                        SproutObjectPool.Release(flyingObj);
                        _remainATK++;
                        _lastSwapRemainATK = _remainATK;
                        addNode.AddHP(nItemColor, HP_TYPE.HP_1);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Applies every queued opponent power-up, with one incoming sound for the whole batch. Each
    /// code maps to an obstacle type as listed, 117 restores zapped gems instead, and unlisted
    /// codes are ignored. The queue is emptied afterwards.
    /// </summary>
    public void GenerateRandomObstacles()
    {
        if(_obstacleAttacks.Count > 0)
        {
            Singleton<AudioManager>.Instance.PowerUpAbilityIncomingAudio();
        }

        for (int i = 0; i < _obstacleAttacks.Count; i++)
        {
            int nPowerUp = _obstacleAttacks[i].nPowerUp;
            if (nPowerUp == 104)
            {
                // Wild Growth
                GenerateRandomObstacles(ITEM_TYPE.OBSTACLE_WILDWEED, _obstacleAttacks[i].nColor, _obstacleAttacks[i].nValue);
            }
            else if (nPowerUp == 117)
            {
                RestoreZappedGems();
            }
            else if (nPowerUp == 127)
            {
                GenerateRandomObstacles(ITEM_TYPE.OBSTACLE_FIRE, _obstacleAttacks[i].nColor, _obstacleAttacks[i].nValue);
            }
            else if (nPowerUp == 128)
            {
                GenerateRandomObstacles(ITEM_TYPE.OBSTACLE_GUARD, _obstacleAttacks[i].nColor, _obstacleAttacks[i].nValue);
            }
            else if (nPowerUp == 129)
            {
                GenerateRandomObstacles(ITEM_TYPE.OBSTACLE_CLOUD, _obstacleAttacks[i].nColor, _obstacleAttacks[i].nValue);
            }
            else if (nPowerUp == 130)
            {
                GenerateRandomObstacles(ITEM_TYPE.OBSTACLE_BOULDER, _obstacleAttacks[i].nColor, _obstacleAttacks[i].nValue);
            }
            else if (nPowerUp == 131)
            {
                GenerateRandomObstacles(ITEM_TYPE.OBSTACLE_FREEZE1, _obstacleAttacks[i].nColor, _obstacleAttacks[i].nValue);
            }
            else if (nPowerUp == 132)
            {
                GenerateRandomObstacles(ITEM_TYPE.OBSTACLE_STORM, _obstacleAttacks[i].nColor, _obstacleAttacks[i].nValue);
            }
            else if (nPowerUp == 133)
            {
                GenerateRandomObstacles(ITEM_TYPE.OBSTACLE_ZAP, _obstacleAttacks[i].nColor, _obstacleAttacks[i].nValue);
            }
            else if (nPowerUp == 138)
            {
                GenerateRandomObstacles(ITEM_TYPE.OBSTACLE_POISON, _obstacleAttacks[i].nColor, _obstacleAttacks[i].nValue);
            }
            else if (nPowerUp == 139)
            {
                GenerateRandomObstacles(ITEM_TYPE.OBSTACLE_VOID, _obstacleAttacks[i].nColor, _obstacleAttacks[i].nValue);
            }
            else if (nPowerUp == 140)
            {
                GenerateRandomObstacles(ITEM_TYPE.OBSTACLE_CAGE1, _obstacleAttacks[i].nColor, _obstacleAttacks[i].nValue);
            }
            else if (nPowerUp == 143)
            {
                GenerateRandomObstacles(ITEM_TYPE.OBSTACLE_MUSHROOM1, _obstacleAttacks[i].nColor, _obstacleAttacks[i].nValue);
            }
            else if (nPowerUp == 144)
            {
                GenerateRandomObstacles(ITEM_TYPE.OBSTACLE_SEED, _obstacleAttacks[i].nColor, _obstacleAttacks[i].nValue);
            }

        }

        _obstacleAttacks.Clear();
    }

    /// <summary>
    /// Converts up to nCount gems into the obstacle. Boulders target the first eight nodes' normal
    /// gems, guards target normal gems on HP-block nodes, and other types target any free normal
    /// gem. Fewer candidates means fewer conversions; nCount 0 does nothing.
    /// </summary>
    public void GenerateRandomObstacles(ITEM_TYPE obstacle, int nPowerColor, int nCount)
    {
        if(nCount == 0) { return; }

        List<Item> changes = GetRandomNormalGems(RandomRange(1, 2));

        if (obstacle == ITEM_TYPE.OBSTACLE_BOULDER)
        {
            changes = GetTopNormalGems(nCount);
        }
        else if (obstacle == ITEM_TYPE.OBSTACLE_GUARD)
        {
            changes = GetATKNormalGems(nCount);
        }
        else
        {
            changes = GetRandomNormalGems(nCount);
        }
        
        for (int idx = 0; idx < changes.Count; idx++)
        {
            if (obstacle == ITEM_TYPE.OBSTACLE_ZAP)
            {
                changes[idx].node.ChangeZappedGem();
            }
            else
            {
                changes[idx].node.ChangeToObstacle(obstacle, nPowerColor);
            }
        }
    }

    /// <summary>
    /// Zaps one random free normal gem; the zap's effect starts from the storm's position.
    /// </summary>
    void GenerateObstacleStorm(Vector3 vStartPos)
    {
        List<Item> items = GetRandomNormalGems(1);
        if (items.Count > 0)
        {
            int rand = RandomRange(0, items.Count);
            items[rand].node.ChangeZappedGem(vStartPos);
        }
    }

    /// <summary>
    /// Moves an insect up its column. An insect already on the top node makes this client report
    /// the opponent's win. Otherwise it climbs to the nearest node above that holds an item. It is
    /// blocked by another insect, by an obstacle item, or by a node obstacle other than cloud, fire
    /// or guard.
    /// </summary>
    void GenerateObstacleInsect(Node curNode)
    {
        if (curNode.IsTop)
        {
            NetworkSender.SendPlayerWinAI(1);
            return;
        }

        Node upperNode = NodeUpper(curNode);
        if (upperNode != null)
        {
            if (upperNode.item == null)
            {
                return;
            }

            if(upperNode.item.obstacle != null && upperNode.item.obstacle.type == ITEM_TYPE.OBSTACLE_BLIGHT_INSECT)
            {
                return;
            }

            if(ItemDef.IsObstacle(upperNode.item.type))
            {
                return;
            }

            if (upperNode.obstacle != null && 
                upperNode.obstacle.type != ITEM_TYPE.OBSTACLE_CLOUD && 
                upperNode.obstacle.type != ITEM_TYPE.OBSTACLE_FIRE &&
                upperNode.obstacle.type != ITEM_TYPE.OBSTACLE_GUARD)
            {
                return;
            }

            upperNode.MoveObstacle(curNode.item.obstacle);
        }
    }

    /// <summary>
    /// Every zapped gem on the board is restored in one pass.
    /// </summary>
    void RestoreZappedGems()
    {
        for (int nIdx = 0; nIdx < _nodes.Count; nIdx++)
        {
            if (_nodes[nIdx].item != null && _nodes[nIdx].item.IsZappedGem())
            {
                _nodes[nIdx].item.RestoreZappedGem();
            }
        }
    }

    /// <summary>
    /// Recolors nCount random normal gems that are not already itemColor. With a known power-up
    /// icon, a gem sprite flies from it to each target, and each landing recolors and starts its
    /// own FindMatches. Without one, all recolor at once and a single FindMatches follows.
    /// </summary>
    public void GenerateRandomGems(int itemColor, int nPowerColor, int nCount)
    {
        List<Item> changes = GetRandomNormalGems(nCount, itemColor);
        bool gemGenerated = false;

        for (int i = 0; i < changes.Count; i++)
        {
            if (PowerUpItem.Last != null)
            {
                Vector3 targetPos = PowerUpItem.Last.goCollect.transform.position;
                targetPos.z = 0;

                GameObject flyingObj = SproutObjectPool.Get(0);
                flyingObj.transform.position = targetPos;
                flyingObj.transform.localScale = Vector3.one;

                SpriteRenderer sr = flyingObj.GetComponent<SpriteRenderer>();

                ITEM_TYPE colorItem = ItemDef.GetGem(itemColor);
                Sprite s = Configure.ItemSprite(colorItem);
                if (s != null)
                {
                    sr.sprite = s;
                }

                Node changeNode = changes[i].node;
                LeanTween.move(flyingObj, changes[i].transform.position, 0.3f)
                .setOnComplete(() =>
                {
                    changeNode.ChangeNormalGemColor(itemColor, nPowerColor, true);
                    SproutObjectPool.Release(flyingObj);
                    FindMatches();
                });
            }
            else
            {
                changes[i].node.ChangeNormalGemColor(itemColor, nPowerColor, true);
                gemGenerated = true;
            }

            
        }

        if (gemGenerated)
        {
            FindMatches();
        }
    }

    public void GenerateBomb(int nPowerColor, int nCount)
    {
        List<Item> changes = GetRandomNormalGems(nCount);
        for (int i = 0; i < changes.Count; i++)
        {
            changes[i].node.ChangeToSpecial(ITEM_TYPE.GEM_SINGLE_BOMB, nPowerColor);
        }
    }

    /// <summary>
    /// The bomb type comes from each chosen gem's own type, so the bomb keeps that gem's color.
    /// </summary>
    public void GenerateColorBomb(int nPowerColor, int nCount)
    {
        List<Item> changes = GetRandomNormalGems(nCount);
        for (int i = 0; i < changes.Count; i++)
        {
            ITEM_TYPE pType = ItemDef.GetBombGem(changes[i].type);
            changes[i].node.ChangeToSpecial(pType, nPowerColor);
        }
    }

    /// <summary>
    /// Same fly-in pattern as GenerateRandomGems, but the rainbow does not start a match check.
    /// </summary>
    public void GenerateRainbow(int nPowerColor, int nCount)
    {
        List<Item> changes = GetRandomNormalGems(nCount);

        for (int i = 0; i < changes.Count; i++)
        {
            if (PowerUpItem.Last != null)
            {
                Vector3 targetPos = PowerUpItem.Last.goCollect.transform.position;
                targetPos.z = 0;

                GameObject flyingObj = SproutObjectPool.Get(0);
                flyingObj.transform.position = targetPos;
                flyingObj.transform.localScale = Vector3.one;

                SpriteRenderer sr = flyingObj.GetComponent<SpriteRenderer>();

                Sprite s = Configure.ItemSprite(ITEM_TYPE.GEM_RAINBOW);
                if (s != null)
                {
                    sr.sprite = s;
                }

                Node changeNode = changes[i].node;
                LeanTween.move(flyingObj, changes[i].transform.position, 0.3f)
                .setOnComplete(() =>
                {
                    changeNode.ChangeToSpecial(ITEM_TYPE.GEM_RAINBOW, nPowerColor);
                    SproutObjectPool.Release(flyingObj);
                });
            }
            else
            {
                changes[i].node.ChangeToSpecial(ITEM_TYPE.GEM_RAINBOW, nPowerColor);
            }   
        }
    }

    /// <summary>
    /// For each gem the shared generator picks 0 for a column gem or 1 for a row gem, drawn before
    /// the animation branch, so both branches use the same number of draws.
    /// </summary>
    public void GenerateColorSweep(int nPowerColor, int nCount)
    {
        List<Item> changes = GetRandomNormalGems(nCount);
        for (int i = 0; i < changes.Count; i++)
        {
            int typeToChange = RandomRange(0, 2);

            if (PowerUpItem.Last != null)
            {
                Vector3 targetPos = PowerUpItem.Last.goCollect.transform.position;
                targetPos.z = 0;

                GameObject flyingObj = SproutObjectPool.Get(0);
                flyingObj.transform.position = targetPos;
                flyingObj.transform.localScale = Vector3.one;

                SpriteRenderer sr = flyingObj.GetComponent<SpriteRenderer>();

                ITEM_TYPE changeType = ItemDef.GetRowGem(changes[i].type);
                if (typeToChange == 0)
                {
                    changeType = ItemDef.GetColGem(changes[i].type);
                }

                Sprite s = Configure.ItemSprite(changeType);
                if (s != null)
                {
                    sr.sprite = s;
                }

                Node changeNode = changes[i].node;
                LeanTween.move(flyingObj, changes[i].transform.position, 0.3f)
                .setOnComplete(() =>
                {
                    if (typeToChange == 0)
                    {
                        changeNode.ChangeToSpecial(changeType, nPowerColor);
                    }
                    else
                    {
                        changeNode.ChangeToSpecial(changeType, nPowerColor);
                    }

                    SproutObjectPool.Release(flyingObj);
                });
            }
            else
            {
                if (typeToChange == 0)
                {
                    ITEM_TYPE i_type = ItemDef.GetColGem(changes[i].type);
                    changes[i].node.ChangeToSpecial(i_type, nPowerColor);
                }
                else
                {
                    ITEM_TYPE i_type = ItemDef.GetRowGem(changes[i].type);
                    changes[i].node.ChangeToSpecial(i_type, nPowerColor);
                }
            }   
        }
    }

    /// <summary>
    /// Items within Manhattan distance 3 of the node: 1 + 4 + 8 + 12 = 25 cells on an open grid,
    /// fewer at the edges. Empty nodes add null entries.
    /// </summary>
    public List<Item> ItemAround25(Node node)
    {
        List<Item> items = new List<Item>();

        for (int i = node.i - 3; i <= node.i + 3; i++)
        {
            for (int j = node.j - 3; j <= node.j + 3; j++)
            {
                if (GetNode(i, j) != null)
                {
                    if (Mathf.Abs(node.i - i) + Mathf.Abs(node.j - j) <= 3)
                    {
                        items.Add(GetNode(i, j).item);
                    }
                }
            }
        }

        return items;
    }

    /// <summary>
    /// The 3x3 block around the node, minus the node itself and the node directly above it: at most
    /// 7 nodes, and only those holding normal gems.
    /// </summary>
    public List<Node> NodeAroundNormal7(Node node)
    {
        List<Node> nodes = new List<Node>();
        for (int i = node.i - 1; i <= node.i + 1; i++)
        {
            for (int j = node.j - 1; j <= node.j + 1; j++)
            {
                Node ret = GetNode(i, j);
                if (ret == null)
                {
                    continue;
                }
                if (node.i == ret.i && node.j == ret.j)
                {
                    continue;
                }

                if (node.i - 1 == ret.i && node.j == ret.j)
                {
                    continue;
                }

                if (ret.item != null && ret.item.IsNormalGem())
                {
                    nodes.Add(ret);
                }
            }
        }

        return nodes;
    }

    /// <summary>
    /// Nearest node above in the same column that holds any item, or null if none.
    /// </summary>
    public Node NodeUpper(Node node)
    {
        for (int i = node.i - 1; i >= 0; i--)
        {
            Node ret = GetNode(i, node.j);
            if (ret == null)
            {
                continue;
            }

            if (ret.item != null)
            {
                return ret;
            }
        }

        return null;
    }
 

    /// <summary>
    /// Items on both diagonals through the node, one row at a time, plus the node's own item. For
    /// node (4, 4), row 2 adds (2, 2) and (2, 6).
    /// </summary>
    public List<Item> XCrossItems(Node node)
    {
        List<Item> itemList = new List<Item>();

        for (int i = 0; i < Node.MAX_ROW; i++)
        {
            if (i < node.i)
            {
                Node first = GetNode(i, node.j - (node.i - i));
                Node second = GetNode(i, node.j + (node.i - i));

                if (first != null && first.item != null)
                {
                    itemList.Add(first.item);
                }

                if (second != null && second.item != null)
                {
                    itemList.Add(second.item);
                }
            }
            else if(i == node.i)
            {
                if(node.item != null)
                {
                    itemList.Add(node.item);
                }
            }
            else if(i > node.i)
            {
                Node first = GetNode(i, node.j - (i - node.i));
                Node second = GetNode(i, node.j + (i - node.i));

                if (first != null && first.item != null)
                {
                    itemList.Add(first.item);
                }

                if (second != null && second.item != null)
                {
                    itemList.Add(second.item);
                }
            }
        }

        return itemList;
    }

    /// <summary>
    /// Nodes of a column reachable from startRow without passing a boulder: down first, then up.
    /// The boulder and anything beyond it are left out. The SortedList keyed by row returns them
    /// top to bottom: with a boulder at row 6 and start row 3, it returns rows 0 to 5.
    /// </summary>
    public List<Node> ColumnItems(int startRow, int column)
    {
        SortedList<int, Node> dicItems = new SortedList<int, Node>();

        for (int i = startRow; i < Node.MAX_ROW; i++)
        {
            Node node = GetNode(i, column);
            if(node == null)
            {
                Debug.LogFormat("ColumnItems is NULL {0}, {1}", i, column);
                break;
            }

            if (node.item != null && node.item.type == ITEM_TYPE.OBSTACLE_BOULDER)
            {
                break;
            }

            dicItems.Add(i, node);
        }

        for (int i = startRow - 1; i >= 0; i--)
        {

            Node node = GetNode(i, column);
            if (node == null)
            {
                Debug.LogFormat("ColumnItems is NULL {0}, {1}", i, column);
                break;
            }

            if (node.item != null && node.item.type == ITEM_TYPE.OBSTACLE_BOULDER)
            {
                break;
            }

            dicItems.Add(i, node);
        }

        return dicItems.Values.ToList();
    }

    /// <summary>
    /// Same as ColumnItems along a row, stopping at boulders, with results ordered left to right.
    /// </summary>
    public List<Node> RowItems(int row, int startCol)
    {
        SortedList<int, Node> dicItems = new SortedList<int, Node>();

        for (int i = startCol; i < Node.MAX_COL; i++)
        {
            var node = GetNode(row, i);
            if (node == null)
            {
                Debug.LogFormat("RowItems is NULL {0}, {1}", row, i);
                break;
            }

            if (node.item != null && node.item.type == ITEM_TYPE.OBSTACLE_BOULDER)
            {
                break;
            }

            dicItems.Add(i, node);
        }

        for (int i = startCol - 1; i >= 0; i--)
        {
            var node = GetNode(row, i);
            if (node == null)
            {
                Debug.LogFormat("RowItems is NULL {0}, {1}", row, i);
                break;
            }

            if (node.item != null && node.item.type == ITEM_TYPE.OBSTACLE_BOULDER)
            {
                break;
            }

            dicItems.Add(i, node);
        }

        return dicItems.Values.ToList();
    }

    public void DestroyDoubleRainbow()
    {
        StartCoroutine(RunDestroyWholeBoard());
    }

    /// <summary>
    /// Destroys every item that double rainbow can break, column by column, 0.2 s per column. The
    /// whole run is skipped if SetState refuses DESTROYING_ITEMS, for example while another destroy
    /// effect holds that state. It ends by restoring the previous state and checking matches.
    /// </summary>
    IEnumerator RunDestroyWholeBoard()
    {
        GAME_STATE prevGameState = state;
        if (SetState(GAME_STATE.DESTROYING_ITEMS))
        {
            yield return new WaitForSeconds(0.1f);

            for (int j = 0; j < Node.MAX_COL; j++)
            {
                for (int i = 0; i < Node.MAX_ROW; i++)
                {
                    Node node = GetNode(i, j);
                    if (node.item != null && ItemDef.DoubleRainbowDestroyable(node.item.type))
                    {
                        node.item.RainbowExplosion();
                        node.item.DestroyItem();
                    }
                }

                yield return new WaitForSeconds(0.2f);
            }

            SetState(prevGameState);

            FindMatches();
        }
    }

    /// <summary>
    /// The rainbow and its neighbours go first; the neighbours' destruction can already start a
    /// match check before the color sweep.
    /// </summary>
    public void DestroyRainbow(Item rainbowItem, int color)
    {
        AddAdjacentItem(rainbowItem);
        rainbowItem.DestroyItem();
        DestroyAdjacentItems();

        DestroyRainbow(color);
    }

    public void DestroyRainbow(int color)
    {
        Singleton<QuestManager>.Instance.Complete(111);
        StartCoroutine(RunDestroyRainbow(color));
    }

    /// <summary>
    /// Destroys every rainbow-breakable item of the color, 0.1 s apart, skipping items already
    /// being destroyed. If no neighbours were destroyed, FindMatches runs here; otherwise
    /// DestroyAdjacentItems has already started it, so exactly one check follows.
    /// </summary>
    IEnumerator RunDestroyRainbow(int color)
    {
        GAME_STATE prevGameState = state;
        if (SetState(GAME_STATE.DESTROYING_ITEMS))
        {
            for (int i = 0; i < _nodes.Count; i++)
            {
                if (_nodes[i].item != null && ItemDef.IsRainbowBreakable(_nodes[i].item.type) && _nodes[i].item.color == color)
                {
                    sameColorList.Add(_nodes[i].item);
                }
            }

            yield return new WaitForSeconds(0.1f);

            for (int i = 0; i < sameColorList.Count; i++)
            {
                Item item = sameColorList[i];
                if (item != null && !item.destroying)
                {
                    item.RainbowExplosion();
                    AddAdjacentItem(item);
                    item.DestroyItem();
                    yield return new WaitForSeconds(0.1f);
                }
            }


            sameColorList.Clear();

            SetState(prevGameState);

            if (DestroyAdjacentItems() == false)
            {
                FindMatches();
            }
        }
    }

    /// <summary>
    /// nCount 0 means every gem of the color; any other value destroys that many random ones.
    /// </summary>
    public void DestroyColorGem(int color, int nCount)
    {
        if(nCount == 0)
        {
            StartCoroutine(RunDestroyRainbow(color));
        }else
        {
            StartCoroutine(RunDestroyGem(color, nCount));
        }
    }

    IEnumerator RunDestroyGem(int color, int nCount)
    {
        GAME_STATE prevGameState = state;
        if (SetState(GAME_STATE.DESTROYING_ITEMS))
        {
            for (int i = 0; i < _nodes.Count; i++)
            {
                if (_nodes[i].item != null && ItemDef.IsRainbowBreakable(_nodes[i].item.type) && _nodes[i].item.color == color)
                {
                    sameColorList.Add(_nodes[i].item);
                }
            }

            // The shared generator decides which gems of the color go; the first nCount after the
            // shuffle are destroyed.
            Shuffle(sameColorList);

            yield return new WaitForSeconds(0.1f);

            for (int i = 0; i < sameColorList.Count; i++)
            {
                if (i >= nCount)
                {
                    break;
                }

                Item item = sameColorList[i];
                if (item != null && !item.destroying)
                {
                    item.RainbowExplosion();
                    AddAdjacentItem(item);
                    item.DestroyItem();
                    yield return new WaitForSeconds(0.1f);
                }
            }


            sameColorList.Clear();

            SetState(prevGameState);

            if (DestroyAdjacentItems() == false)
            {
                FindMatches();
            }
        }
    }

    /// <summary>
    /// Every node's HP block is destroyed, column by column; every grid cell is expected to have a
    /// node.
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
    /// Destroys one target. A random HP block comes first. Without blocks, the objective list
    /// decides: the first obstacle objective wins while obstacles exist, otherwise the last
    /// non-obstacle objective seen. An obstacle target is the first registered one of that type,
    /// else any random one. For seeds and boulders the item below is destroyed instead.
    /// </summary>
    public void ApplyBreak1Skill()
    {
        if(ATKNodes.Count > 0)
        {
            StartCoroutine(RunDestroyATKNodes());
        }
        else
        {

            ITEM_TYPE picked = ITEM_TYPE.NONE;
            for (int i = 0; i < UIController.Instance.collections.Count; i++)
            {
                if (_obstacles.Count > 0 && UIController.Instance.collections[i].objType == OBJECTIVE_TYPE.OBSTACLE)
                {
                    picked = UIController.Instance.collections[i].itemType;
                    break;
                }
                else if (UIController.Instance.collections[i].objType != OBJECTIVE_TYPE.OBSTACLE)
                {
                    picked = UIController.Instance.collections[i].itemType;
                }

            }

            if (ItemDef.IsObstacle(picked))
            {
                Obstacle target = null;
                for (int i = 0; i < _obstacles.Count; i++)
                {
                    if (_obstacles[i].type == picked)
                    {
                        target = _obstacles[i];
                        break;
                    }
                }

                if (target == null && _obstacles.Count > 0)
                {
                    // This fallback draws from UnityRandom, not the shared generator.
                    target = _obstacles[UnityRandom.Range(0, _obstacles.Count)];
                }
				
                if (target != null)
                {
					if (target.type == ITEM_TYPE.OBSTACLE_SEED || target.type == ITEM_TYPE.OBSTACLE_BOULDER) {
						Node bottomNode = target.item.node.Bottom;
						if (bottomNode.item != null) {
							StartCoroutine (RunDestroyItem (bottomNode.item));
						}
					} else {
						if (target.item != null) {
							StartCoroutine (RunDestroyItem (target.item));
						}
						else if (target.node != null) {
							StartCoroutine (RunDestroyItem (target.node.item));
						}
					}
                }
            }
            else if (picked == ITEM_TYPE.NONE)
            {
                List<Item> randomGems = GetRandomNormalGems(1);
                StartCoroutine(RunDestroyItem(randomGems[0]));
            }
            else
            {
                List<Item> randomGems = GetGemsWithType(1, picked);
                StartCoroutine(RunDestroyItem(randomGems[0]));
            }
        }
    }

    IEnumerator RunDestroyATKNodes()
    {
        GAME_STATE prevGameState = state;
        if (SetState(GAME_STATE.DESTROYING_ITEMS))
        {
            yield return new WaitForSeconds(0.1f);
            // The block is chosen with the shared generator.
            int index = RandomRange(0, ATKNodes.Count);
            ATKNodes[index].item.DestroyItem();
            SetState(prevGameState);
            FindMatches();
        }
    }

    /// <summary>
    /// Destroys one item under DESTROYING_ITEMS and checks matches; it does nothing if SetState
    /// refuses the state.
    /// </summary>
    IEnumerator RunDestroyItem(Item destroyItem)
    {
        GAME_STATE prevGameState = state;
        if (SetState(GAME_STATE.DESTROYING_ITEMS))
        {
            yield return new WaitForSeconds(0.1f);
            destroyItem.DestroyItem();
            SetState(prevGameState);
            FindMatches();
        }
    }

    void DestroyCleanse()
    {
    }

    IEnumerator RunDestroyCleanse()
    {
        GAME_STATE prevGameState = state;
        if (SetState(GAME_STATE.DESTROYING_ITEMS))
        {
            yield return new WaitForSeconds(0.1f);
            SetState(prevGameState);
            FindMatches();
        }
    }

    /// <summary>
    /// Items carrying an obstacle add nothing. Otherwise each of the four neighbours whose type is
    /// cleared by adjacency is queued once.
    /// </summary>
    void AddAdjacentItem(Item checkItem)
    {
        if(checkItem.obstacle != null) { return; }

        if (checkItem.Top != null && ItemDef.IsClearedAdjacent(checkItem.Top.type) && _adjacentsItems.Contains(checkItem.Top) == false)
        {
            _adjacentsItems.Add(checkItem.Top);
        }

        if (checkItem.Right != null && ItemDef.IsClearedAdjacent(checkItem.Right.type) && _adjacentsItems.Contains(checkItem.Right) == false)
        {
            _adjacentsItems.Add(checkItem.Right);
        }

        if (checkItem.Bottom != null && ItemDef.IsClearedAdjacent(checkItem.Bottom.type) && _adjacentsItems.Contains(checkItem.Bottom) == false)
        {
            _adjacentsItems.Add(checkItem.Bottom);
        }

        if (checkItem.Left != null && ItemDef.IsClearedAdjacent(checkItem.Left.type) && _adjacentsItems.Contains(checkItem.Left) == false)
        {
            _adjacentsItems.Add(checkItem.Left);
        }
    }

    /// <summary>
    /// Destroys the queued neighbours. A neighbour whose obstacle's DestroyCount returns true keeps
    /// its item for now. The queue is cleared each call, and destroying anything starts a match
    /// check and returns true.
    /// </summary>
    bool DestroyAdjacentItems()
    {
        bool bRet = false;
        for (int k = 0; k < _adjacentsItems.Count; k++)
        {
            if (_adjacentsItems[k] == null) continue;

            if(_adjacentsItems[k].obstacle != null)
            {
                if(_adjacentsItems[k].obstacle.DestroyCount() == true)
                {
                    continue;
                }
            }

            _adjacentsItems[k].DestroyItem();
            bRet = true;
        }

        _adjacentsItems.Clear();

        if (bRet)
        {
            FindMatches();
            return true;
        }

        return false;
    }

    /// <summary>
    /// When this gem completes a power-up's charge, an icon grows to 2x over 0.5 s, then flies to
    /// the power-up while shrinking back. The flight lasts distance / 15 s, so 6 units take 0.4 s.
    /// Power-ups already full are skipped.
    /// </summary>
    public void CollectChargePowerup(Item item)
    {
        if (state == GAME_STATE.GAME_OVER) { return; }
        if (item.IsNormalGem() == false) { return; }

        List<PowerUpItem> targetItems = PowerUpController.Instance.GetItemColorTarget(item.color);
        if (targetItems.Count == 0) { return; }

        foreach (PowerUpItem powerUpItem in targetItems)
        {
            if (powerUpItem.IsFullCharged) { continue; }

            bool bFullCharge = powerUpItem.IsNextFullCharge();
            if (bFullCharge)
            {
                GameObject obj = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Prefabs/FlyingItems/flying_powerup"));
                FlyingPowerup flying = obj.GetComponent<FlyingPowerup>();
                flying.SetData(powerUpItem.activeData);
                obj.transform.position = item.transform.position;

                Vector3 vTarget = powerUpItem.goCollect.transform.position;
                vTarget.z = 0;

                float distance = Vector3.Distance(vTarget, obj.transform.position);
                float playTime = 15f;
                float distRatio = distance / playTime;

                LeanTween.scale(obj, Vector3.one * 2f, 0.5f).setOnComplete(delegate ()
                {

                    LeanTween.move(obj, vTarget, distRatio).setOnComplete(() =>
                        {
                            SproutObjectPool.Release(obj);
                        });

                    LeanTween.scale(obj, Vector3.one, distRatio);
                });
            }
        }
    }

    /// <summary>
    /// Sends an objective gem flying to its UI counter. Only normal, power and rainbow gems with a
    /// matching objective count. PreCollect runs at once, and Collect runs when the flight lands in
    /// RunCollectObjective.
    /// </summary>
    public void CollectObjective(Item item)
    {
        if (state == GAME_STATE.GAME_OVER) { return; }
        if (item.IsNormalGem() == false && ItemDef.IsPowerGem(item) == false && ItemDef.IsRainBow(item) == false) { return; }
        UICollection damage = UIController.Instance.GetObjective(item);

        if (damage == null)
        {
            return;
        }

        damage.PreCollect();

        GameObject flyingObj = SproutObjectPool.Get(0);
        flyingObj.transform.position = item.transform.position;
        flyingObj.transform.localScale = Vector3.one;

        SpriteRenderer sr = flyingObj.GetComponent<SpriteRenderer>();

        Sprite s = Configure.ItemSprite(item.type);
        if (s != null)
        {
            sr.sprite = s;

            zapGemsList.Add(item.color);
        }

        FlyingTrailer trailer = flyingObj.GetComponent<FlyingTrailer>();

        if(trailer != null)
        {
            trailer.SetTrailer(Configure.ItemToTimerColor(item.color));
        }

        StartCoroutine(RunCollectObjective(flyingObj, damage));
    }

    /// <summary>
    /// Same flight for an HP block, using pool slot 1 and the block's current sprite.
    /// </summary>
    public void CollectObjective(HPBlock hpBlock)
    {
        if (state == GAME_STATE.GAME_OVER) { return; }

        UICollection damage = UIController.Instance.GetObjective(hpBlock);

        if (damage == null)
        {
            return;
        }

        damage.PreCollect();

        GameObject flyingObj = SproutObjectPool.Get(1);
        flyingObj.transform.position = hpBlock.transform.position;
        flyingObj.transform.localScale = Vector3.one;

        SpriteRenderer sr = flyingObj.GetComponent<SpriteRenderer>();

        sr.sprite = hpBlock.CurrentSprite;

        StartCoroutine(RunCollectObjective(flyingObj, damage));
    }

    /// <summary>
    /// Same flight for an obstacle, using its obstacle sprite.
    /// </summary>
    public void CollectObjective(Obstacle obs)
    {
        if (state == GAME_STATE.GAME_OVER) { return; }
        UICollection damage = UIController.Instance.GetObjective(obs);

        if (damage == null)
        {
            return;
        }

        damage.PreCollect();

        GameObject flyingObj = SproutObjectPool.Get(1);
        flyingObj.transform.position = obs.transform.position;
        flyingObj.transform.localScale = Vector3.one;

        SpriteRenderer sr = flyingObj.GetComponent<SpriteRenderer>();

        sr.sprite = Configure.ObstacleSprite(obs.type);

        StartCoroutine(RunCollectObjective(flyingObj, damage));
    }



    /// <summary>
    /// Flies a collected sprite to its counter along a curve. x and y are keyed from 0 to 0.4 with
    /// a random midpoint at 0.2 (x ±2, y up to 1 lower). A longer path plays slower: squared
    /// distance under 10 takes 0.4 s, under 30 takes 0.6 s, otherwise 0.8 s. flyingItems counts the
    /// flight only after the first fixed-update wait.
    /// </summary>
    IEnumerator RunCollectObjective(GameObject flyingObj, UICollection target)
    {
        yield return new WaitForFixedUpdate();

        flyingItems++;

        AnimationCurve curveX = new AnimationCurve(new[] {
            new Keyframe(0f, flyingObj.transform.position.x),
            new Keyframe (0.4f, target.transform.position.x)
        });
        AnimationCurve curveY = new AnimationCurve(new[] {
            new Keyframe(0f, flyingObj.transform.position.y),
            new Keyframe(0.4f, target.transform.position.y)
        });

        curveX.AddKey(0.2f, flyingObj.transform.position.x + UnityRandom.Range(-2f, 2f));
        curveY.AddKey(0.2f, flyingObj.transform.position.y + UnityRandom.Range(-1f, 0f));

        Vector3 targetPos = target.transform.transform.transform.position;
        float distance = Vector2.SqrMagnitude(new Vector2(targetPos.x, target.transform.transform.transform.position.y) - new Vector2(flyingObj.transform.transform.position.x, flyingObj.transform.transform.position.y));
        float startTime = Time.time;

        float speed = 2.0f;
        if (distance < 10f)
        {
            speed = 1.0f;
        }
        else if (distance < 30f)
        {
            speed = 1.5f;
        }

        float distCovered = 0;
        while (distCovered < 0.4f)
        {
            distCovered = (Time.time - startTime) / speed;
            flyingObj.transform.position = new Vector3(curveX.Evaluate(distCovered), curveY.Evaluate(distCovered), 0);
                
            yield return new WaitForFixedUpdate();
        }

        Singleton<AudioManager>.Instance.ChargeCollectAudio();

        flyingObj.transform.DOScale(0, 0.3f);

        target.Collect();
        flyingItems--;

        // Outside SeeSaw play, the last landing flight triggers a creature attack or celebration,
        // then opponent damage flagged by whether the level is complete.
        if (PlayManager.IsSeeSawPlay == false && flyingItems <= 0)
        {
            if(PlayManager.HasBlobMonster)
            {
                CreatureController.Instance.OnLocalRandomAttack();
            }
            else
            {
                CreatureController.Instance.OnLocalRandomCelebration();
            }
            yield return new WaitForSeconds(0.2f);

            if (PlayManager.HasBlobMonster)
            {
                if (UIController.Instance.IsLevelCompleted())
                {
                    CreatureController.Instance.OnOppDamaged(true);
                }
                else
                {
                    CreatureController.Instance.OnOppDamaged(false);
                }
            }
        }

        yield return new WaitForSeconds(0.3f);

        SproutObjectPool.Release(flyingObj);
    }

    /// <summary>
    /// Turns the prompt on and tints its particle start colors and sprites to the power-up color.
    /// </summary>
    public void ShowFxPowerUp(Color color)
    {
        fxPowerupPrompt.SetActive(true);

        ParticleSystem[] particless = fxPowerupPrompt.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem children in particless)
        {
            ParticleSystem.MainModule main = children.main;
            ParticleSystem.MinMaxGradient grad = main.startColor;
            grad.color = color;
            main.startColor = grad;
        }

        SpriteRenderer[] srs = fxPowerupPrompt.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer spriteRenderer in srs)
        {
            spriteRenderer.color = color;
        }
    }

    public void HideFxPowerUp()
    {
        fxPowerupPrompt.SetActive(false);
    }

    /// <summary>
    /// Reloads every item's sprite after the delay so they pick up the current greyscale setting.
    /// </summary>
    IEnumerator RunGemSprite(float delay)
    {
        yield return new WaitForSeconds(delay);

        for(int i = 0; i < _nodes.Count; i++)
        {
            if (_nodes[i] != null && _nodes[i].item != null)
            {
                _nodes[i].item.ReloadSprite();
            }
        }
    }

    void ShowInspiringPopup()
    {
        int rand = UnityRandom.Range(0, 4);
        InspiringPopup.Open(rand);
    }

    /// <summary>
    /// A duel counts as complete when the opponent is out of moves and the local score is higher.
    /// The check also sets GAME_OVER, so a second call returns false. Other modes ask the UI.
    /// </summary>
    public bool IsLevelCompleted()
    {
        if (state == GAME_STATE.GAME_OVER) return false;
        if (PlayManager.IsSeeSawDuel == true)
        {
            if (_oppChar.CurrentMoves <= 0 && _localChar.CurrentScore > _oppChar.CurrentScore && SetState(GAME_STATE.GAME_OVER) == true)
            {
                return true;
            }

            return false;
        }
        else
        {
            return UIController.Instance.IsLevelCompleted();
        }
    }

    /// <summary>
    /// Both senders wait until the end of the frame before sending; they are started by name.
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

    /// <summary>
    /// Picks up to `number` distinct normal gems, with no obstacle on the gem or its node and a
    /// color other than exceptColor. Drawing without replacement from the shared generator makes
    /// the list's order the draw order, and it is shorter when there are too few candidates.
    /// </summary>
    List<Item> GetRandomNormalGems(int number, int exceptColor = 0)
    {
        List<Item> Items = new List<Item>();
        List<Item> Foundgems = new List<Item>();

        for (int i = 0; i < _nodes.Count; i++)
        {
            if (_nodes[i].obstacle != null)
            {
                continue;
            }

            if (_nodes[i].item != null && _nodes[i].obstacle == null && _nodes[i].item.obstacle == null && _nodes[i].item.IsNormalGem() && _nodes[i].item.color != exceptColor)
            {
                Items.Add(_nodes[i].item);
            }
        }

        while (Foundgems.Count < number && Items.Count > 0)
        {
            Item item = Items[RandomRange(0, Items.Count)];
            Foundgems.Add(item);
            Items.Remove(item);
        }

        return Foundgems;
    }

    /// <summary>
    /// Unity's object bool test skips empty nodes; any item of the exact type qualifies, obstacle
    /// or not.
    /// </summary>
    List<Item> GetGemsWithType(int number, ITEM_TYPE getType)
    {
        List<Item> Items = new List<Item>();
        List<Item> Foundgems = new List<Item>();

        for (int i = 0; i < _nodes.Count; i++)
        {
            if (_nodes[i].item && _nodes[i].item.type == getType)
            {
                Items.Add(_nodes[i].item);
            }
        }

        while (Foundgems.Count < number && Items.Count > 0)
        {
            Item item = Items[RandomRange(0, Items.Count)];
            Foundgems.Add(item);
            Items.Remove(item);
        }

        return Foundgems;
    }

    /// <summary>
    /// First ability-1 item in row-major order, or null.
    /// </summary>
    public Item GetAbility1()
    {
        for (int i=0; i<_nodes.Count; ++i)
            if(_nodes[i].item != null && _nodes[i].item.type == ITEM_TYPE.GEM_ABILITY1)
            {
                return _nodes[i].item;
            }

        return null;
    }

    /// <summary>
    /// Like GetRandomNormalGems but only on nodes holding an HP block, with no color filter.
    /// </summary>
    List<Item> GetATKNormalGems(int number)
    {
        List<Item> Items = new List<Item>();
        List<Item> Foundgems = new List<Item>();

        for (int i = 0; i < _nodes.Count; i++)
        {
            if (_nodes[i].item != null && _nodes[i].hp != null && _nodes[i].obstacle == null && _nodes[i].item.obstacle == null && _nodes[i].item.IsNormalGem())
            {
                Items.Add(_nodes[i].item);
            }
        }

        while (Foundgems.Count < number && Items.Count > 0)
        {
            Item item = Items[RandomRange(0, Items.Count)];
            Foundgems.Add(item);
            Items.Remove(item);
        }

        return Foundgems;
    }

    /// <summary>
    /// Only _nodes[0] to _nodes[7], the first eight nodes in row-major order, are candidates.
    /// </summary>
    List<Item> GetTopNormalGems(int nCount)
    {
        List<Item> Items = new List<Item>();
        List<Item> Foundgems = new List<Item>();

        for (int i = 0; i < 8; i++)
        {
            if (_nodes[i].item != null && _nodes[i].obstacle == null && _nodes[i].item.obstacle == null && _nodes[i].item.IsNormalGem())
            {
                Items.Add(_nodes[i].item);
            }
        }

        while (Foundgems.Count < nCount && Items.Count > 0)
        {
            Item item = Items[RandomRange(0, Items.Count)];
            Foundgems.Add(item);
            Items.Remove(item);
        }

        return Foundgems;
    }

    /// <summary>
    /// Zeroes both re-entry counters and stops the hint coroutines. StopCoroutine with a name stops
    /// only coroutines started by that name, and this class starts both only by name.
    /// </summary>
    void CancelHint()
    {
        checkHintCall = 0;
        showHintCall = 0;
        StopCoroutine("CheckHint");
        StopCoroutine("ShowHint");
    }

    public void TestCheckHint()
    {
        StartCoroutine("CheckHint");
    }

    /// <summary>
    /// Hint loop. After 0.5 s it stops if another copy is running, hints are off, the board is not
    /// waiting, or swaps are locked. Otherwise it tries HP-block hints, then rainbows, abilities
    /// and color matches. A found move is swapped directly in simulation mode; otherwise it is
    /// shown after hintDelay by ShowHint, which restarts this check. With no move at all, a shuffle
    /// is requested from the server once.
    /// </summary>
    public IEnumerator CheckHint()
    {
        yield return new WaitForSeconds(0.5f);

        checkHintCall++;

        Debug.LogFormat("CheckHint {0}", checkHintCall);

        if (checkHintCall > 1)
        {
            checkHintCall--;
            Debug.LogFormat("Cancel checking hint because of multiple hint call {0}", checkHintCall);
            yield break;
        }

        if (!Configure.Instance.showHint)
        {
            checkHintCall--;
            yield break;
        }

        // Clears the previous highlight before a new search fills hintItems again.
        HideHint();

        if (state != GAME_STATE.WAITING_USER_SWAP)
        {
            checkHintCall--;
            yield break;
        }

        if (SwapLock.Local)
        {
            checkHintCall--;
            yield break;
        }

        if (GetHintByHPBlock())
        {
            if (PlayManager.IsSimulation)
            {
                if (hintAction != null)
                {
                    hintAction.DoSwap();
                }
                checkHintCall--;
            }
            else
            {
                yield return new WaitForSeconds(Configure.Instance.hintDelay);
                StartCoroutine("ShowHint");
                checkHintCall--;
            }
        }
        else if (GetHintByRainbow() || GetHintByAbility() || GetHintByColor())
        {
            if (PlayManager.IsSimulation)
            {
                if (hintAction != null)
                {
                    hintAction.DoSwap();
                }
                checkHintCall--;
            }
            else
            {
                yield return new WaitForSeconds(Configure.Instance.hintDelay);
                StartCoroutine("ShowHint");
                checkHintCall--;
            }
        }
        else
        {
            // The state switch keeps the shuffle request to one; the server's
            // GC_SHUFFLE_BOARD_NOTI then runs RunNoMatches with the popup.
            if (SetState(GAME_STATE.NO_MATCHES_REGENERATING))
            {
                NetworkSender.SendShuffleBoard();
            }
        }

        
    }

    /// <summary>
    /// Power-up shuffle: the same reshuffle without the no-match popup, and only if the state
    /// switch is accepted.
    /// </summary>
    public void ShuffleBoard()
    {
        if (SetState(GAME_STATE.NO_MATCHES_REGENERATING))
        {
            StartCoroutine(RunNoMatches(false));
        }
    }

    /// <summary>
    /// Reshuffles movable normal gems among their own nodes. The match ends as the opponent's win
    /// if no color has three matchable gems, or if 101 shuffles find no move. After animating, it
    /// returns to waiting and then either signals the finished power-up or checks matches and
    /// restarts hints.
    /// </summary>
    IEnumerator RunNoMatches(bool noMatches = false)
    {
        CancelHint();
        _lastCleanWeed = true;

        SwapLock.Local = true;

        Singleton<AudioManager>.Instance.NoMatchesAudio();
        if (noMatches)
        {
            BasePopup<NoMatchPopup>.Open();
        }
        yield return new WaitForSeconds(0.8f);
        BasePopup<NoMatchPopup>.Close();

        float fMaxMovingTime = 0.5f;

        List<Item> moveItems = new List<Item>();
        List<Node> moveNodes = new List<Node>();
        // Counts of matchable gems for colors 1 to 6, stored at color - 1.
        int[] moveColors = new int[6];

        for (int i = 0; i < _nodes.Count; i++)
        {
            Item item = _nodes[i].item;
            if (item != null)
            {
                if(ItemDef.Movable(item) && item.IsNormalGem())
                {
                    moveItems.Add(_nodes[i].item);
                    moveNodes.Add(_nodes[i].item.node);
                }

                if(ItemDef.Matchable(item) && item.color != 0)
                {
                    moveColors[item.color - 1]++;
                }
                

                item.CancelSwap();
            }
        }

        bool IsNoMatches = true;
        for(int i = 0; i < moveColors.Length; i++)
        {
            if(moveColors[i] >= 3)
            {
                IsNoMatches = false;
                break;
            }
        }

        if (IsNoMatches)
        {
            GameMsgPopup.Open(LocalizationData.Get("POPUP_NO_MATCH_END"), 1.5f);
            yield return new WaitForSeconds(1.5f);

            StartCoroutine(RunSendOppWin());
            yield break;
        }


        float delay;
        IsNoMatches = true;
        int NoMatchesCount = 100;
        // Each try shuffles with the shared generator and reassigns nodes in place. GetHintByColor
        // tests the result. The counter starts at 100 and stops after it drops below zero: 101
        // tries.
        while (true)
        {
            Shuffle(moveItems);
            for (int i = 0; i < moveItems.Count; i++)
            {
                moveNodes[i].item = moveItems[i];
                moveItems[i].SetNode(moveNodes[i]);
            }
            
            if (GetHintByColor())
            {
                IsNoMatches = false;
                break;
            }

            NoMatchesCount--;
            if(NoMatchesCount < 0)
            {
                break;
            }
        }

        if(IsNoMatches)
        {
            GameMsgPopup.Open(LocalizationData.Get("POPUP_NO_MATCH_END"), 3f);
            yield return new WaitForSeconds(1.5f);

            StartCoroutine(RunSendOppWin());
            yield break;
        }

        for (int i = 0; i < moveItems.Count; i++)
        {
            // Each gem starts its 0.5 s ease-out-back move after a random delay of up to 0.3 s;
            // the 0.6 s wait that follows covers the longest move but not the overshoot-free end
            // of every delay.
            delay = UnityRandom.Range(0f, 0.3f);
            LeanTween.move(moveItems[i].gameObject, moveItems[i].node.itemPosition, fMaxMovingTime)
            .setEaseOutBack()
            .setDelay(delay)
            .setOnComplete(() =>
            {
            });
        }
        
        yield return new WaitForSeconds(0.6f);
        SetState(GAME_STATE.WAITING_USER_SWAP);
        // A shuffle from the power-up fires CompletePowerUp and stops. Otherwise an automatic
        // shuffle counts as a swap for zapped gems, and a broken zap skips the match check.
        if (PowerUpItem.CurrentAbility == 102)
        {
            UnityEventManager.TriggerEvent("CompletePowerUp");
        }
        else
        {
            yield return new WaitForSeconds(0.1f);

            if (noMatches)
            {
                if (CheckUserSwap(true, 1) == false)
                {
                    FindMatches();
                    yield return new WaitForSeconds(0.5f);
                    StartCoroutine("CheckHint");
                }
            }
            else
            {
                FindMatches();
                yield return new WaitForSeconds(0.5f);
                StartCoroutine("CheckHint");
            }
        }

    }

    /// <summary>
    /// In-place Fisher–Yates shuffle using the shared generator, so it gives the same order for the
    /// same generator state.
    /// </summary>
    private void Shuffle(IList source)
    {
        for (int i = source.Count - 1; i > 0; i--)
        {
            int j = Random(i + 1);

            object temp = source[i];
            source[i] = source[j];
            source[j] = temp;
        }
    }

    /// <summary>
    /// Shuffles in place with UnityRandom, so the shared generator is not advanced; it returns the
    /// same list it was given.
    /// </summary>
    private IList LocalShuffle(IList source)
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

    /// <summary>
    /// Highlights the current hint items for 1.5 s, then restarts CheckHint, which clears them. A
    /// second copy exits at once; with hints off it exits without restarting the loop.
    /// </summary>
    public IEnumerator ShowHint()
    {
        showHintCall++;
        if (showHintCall > 1)
        {
            showHintCall--;
            yield break;
        }

        if (!Configure.Instance.showHint)
        {
            yield break;
        }

        for (int i = 0; i < hintItems.Count; i++)
        {
            Item item = hintItems[i];
            if (item != null)
            {
                item.ShowHint();
            }
        }

        if (hintItems.Count > 0)
        {
            yield return new WaitForSeconds(1.5f);
        }

        showHintCall--;

        StartCoroutine("CheckHint");
    }

    public void HideHint()
    {
        for (int i = 0; i < hintItems.Count; i++)
        {
            Item item = hintItems[i];
            if (item != null)
            {
                item.HideHint();
            }
        }
        hintItems.Clear();
    }

    /// <summary>
    /// Adds the node's item if it has the color and can match. needMove marks the item that would
    /// move into place, which must also be swappable.
    /// </summary>
    void CheckHintNode(Node node, int color, bool needMove = false)
    {
        if (node != null && node.item != null && node.item.color == color)
        {
            if (needMove)
            {
                if (ItemDef.Swappable(node.item.type) && ItemDef.Matchable(node.item.type))
                {
                    hintItems.Add(node.item);
                }
                return;
            }

            if (ItemDef.Matchable(node.item.type))
            {
                hintItems.Add(node.item);
            }
        }
    }

    /// <summary>
    /// True if any hinted item stands on a node with an HP block.
    /// </summary>
    bool ContainHPInHintNodes()
    {
        for (int i = 0; i < hintItems.Count; i++)
        {
            if (hintItems[i].node.hp != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Searches for a swap that makes a match. Colors are tried with objective colors first, then
    /// the rest in a fresh local shuffle. Every swappable, matchable item is tried as the pivot,
    /// column by column. For a color, a pattern holds when the neighbour the pivot swaps with has
    /// that color and the two cells lined up from the pivot's cell do too. The pivot's own color is
    /// not checked.
    /// </summary>
    bool GetHintByColor()
    {
        // 매치 가능한 랜덤 컬러 순서를 미리 얻어서
        LocalShuffle(usingColors);
        List<int> titleColors = new List<int>(objectiveColors);
        titleColors.AddRange(usingColors);

        foreach(var colorItem in titleColors)
        {
            for (int j = 0; j < Node.MAX_COL; j++)
            {
                for (int i = 0; i < Node.MAX_ROW; i++)
                {
                    Node node = GetNode(i, j);
                    if (node == null)
                    {
                        continue;
                    }

                    if (node.item == null || node.item.Swappable() == false || !ItemDef.Matchable(node.item))
                    {
                        continue;
                    }

                    hintAction = null;
                    hintItems.Clear();

                    // bottom
                    CheckHintNode(GetNode(i + 1, j), colorItem, true);
                    CheckHintNode(GetNode(i, j - 1), colorItem);
                    CheckHintNode(GetNode(i, j - 2), colorItem);
                    if (hintItems.Count == 3)
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.BOTTOM);
                        return true;
                    }

                    hintAction = null;
                    hintItems.Clear();

                    // top
                    CheckHintNode(GetNode(i - 1, j), colorItem, true);
                    CheckHintNode(GetNode(i, j - 1), colorItem);
                    CheckHintNode(GetNode(i, j - 2), colorItem);
                    if (hintItems.Count == 3)
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.TOP);
                        return true;
                    }

                    hintAction = null;
                    hintItems.Clear();

                    // bottom
                    CheckHintNode(GetNode(i + 1, j), colorItem, true);
                    CheckHintNode(GetNode(i, j + 1), colorItem);
                    CheckHintNode(GetNode(i, j + 2), colorItem);
                    if (hintItems.Count == 3)
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.BOTTOM);
                        return true;
                    }

                    hintAction = null;
                    hintItems.Clear();

                    // top
                    CheckHintNode(GetNode(i - 1, j), colorItem, true);
                    CheckHintNode(GetNode(i, j + 1), colorItem);
                    CheckHintNode(GetNode(i, j + 2), colorItem);
                    if (hintItems.Count == 3)
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.TOP);
                        return true;
                    }

                    hintAction = null;
                    hintItems.Clear();

                    // right
                    CheckHintNode(GetNode(i, j + 1), colorItem, true);
                    CheckHintNode(GetNode(i - 1, j), colorItem);
                    CheckHintNode(GetNode(i - 2, j), colorItem);
                    if (hintItems.Count == 3)
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.RIGHT);
                        return true;
                    }

                    hintAction = null;
                    hintItems.Clear();

                    // right
                    CheckHintNode(GetNode(i, j + 1), colorItem, true);
                    CheckHintNode(GetNode(i + 1, j), colorItem);
                    CheckHintNode(GetNode(i + 2, j), colorItem);
                    if (hintItems.Count == 3)
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.RIGHT);
                        return true;
                    }

                    hintAction = null;
                    hintItems.Clear();

                    // left
                    CheckHintNode(GetNode(i, j - 1), colorItem, true);
                    CheckHintNode(GetNode(i - 1, j), colorItem);
                    CheckHintNode(GetNode(i - 2, j), colorItem);
                    if (hintItems.Count == 3)
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.LEFT);
                        return true;
                    }

                    hintAction = null;
                    hintItems.Clear();

                    // left
                    CheckHintNode(GetNode(i, j - 1), colorItem, true);
                    CheckHintNode(GetNode(i + 1, j), colorItem);
                    CheckHintNode(GetNode(i + 2, j), colorItem);
                    if (hintItems.Count == 3)
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.LEFT);
                        return true;
                    }

                    hintAction = null;
                    hintItems.Clear();

                    // left
                    CheckHintNode(GetNode(i, j - 1), colorItem, true);
                    CheckHintNode(GetNode(i, j + 1), colorItem);
                    CheckHintNode(GetNode(i, j + 2), colorItem);
                    if (hintItems.Count == 3)
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.LEFT);
                        return true;
                    }

                    hintAction = null;
                    hintItems.Clear();

                    // right
                    CheckHintNode(GetNode(i, j + 1), colorItem, true);
                    CheckHintNode(GetNode(i, j - 1), colorItem);
                    CheckHintNode(GetNode(i, j - 2), colorItem);
                    if (hintItems.Count == 3)
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.RIGHT);
                        return true;
                    }

                    hintAction = null;
                    hintItems.Clear();

                    // top
                    CheckHintNode(GetNode(i - 1, j), colorItem, true);
                    CheckHintNode(GetNode(i + 1, j), colorItem);
                    CheckHintNode(GetNode(i + 2, j), colorItem);
                    if (hintItems.Count == 3)
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.TOP);
                        return true;
                    }

                    hintAction = null;
                    hintItems.Clear();

                    // bottom
                    CheckHintNode(GetNode(i + 1, j), colorItem, true);
                    CheckHintNode(GetNode(i - 1, j), colorItem);
                    CheckHintNode(GetNode(i - 2, j), colorItem);
                    if (hintItems.Count == 3)
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.BOTTOM);
                        return true;
                    }

                    hintAction = null;
                    hintItems.Clear();

                    // Gap patterns: the pivot sits between matching neighbours. Left and right
                    // matches count in leftMatch and top and bottom ones in rightMatch. Two
                    // adjacent power gems return a combine hint at once.
                    int leftMatch = 0;
                    int[] bLeftMatch = new int[2];

                    int rightMatch = 0;
                    int[] bRightMatch = new int[2];

                    Node temp = null;
                    temp = node.Left;
                    if (temp != null && temp.item != null && ItemDef.Matchable(temp.item) && temp.item.Swappable())
                    {
                        if (temp.item.color == colorItem)
                        {
                            hintItems.Add(temp.item);
                            bLeftMatch[0] = 1;
                            leftMatch++;
                        }

                        if (ItemDef.IsPowerGem(node.item) && ItemDef.IsPowerGem(temp.item))
                        {
                            hintItems.Add(node.item);
                            hintItems.Add(temp.item);
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.LEFT);
                            return true;
                        }
                    }

                    temp = node.Right;
                    if (temp != null && temp.item != null && ItemDef.Matchable(temp.item) && temp.item.Swappable())
                    {
                        if (temp.item.color == colorItem)
                        {
                            hintItems.Add(temp.item);
                            bLeftMatch[1] = 1;
                            leftMatch++;
                        }

                        if (ItemDef.IsPowerGem(node.item) && ItemDef.IsPowerGem(temp.item))
                        {
                            hintItems.Add(node.item);
                            hintItems.Add(temp.item);
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.RIGHT);
                            return true;
                        }
                    }

                    temp = node.Top;
                    if (temp != null && temp.item != null && ItemDef.Matchable(temp.item) && temp.item.Swappable())
                    {
                        if (temp.item.color == colorItem)
                        {
                            hintItems.Add(temp.item);
                            bRightMatch[0] = 1;
                            rightMatch++;
                        }

                        if (ItemDef.IsPowerGem(node.item) && ItemDef.IsPowerGem(temp.item))
                        {
                            hintItems.Add(node.item);
                            hintItems.Add(temp.item);
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.TOP);
                            return true;
                        }
                    }

                    temp = node.Bottom;
                    if (temp != null && temp.item != null && ItemDef.Matchable(temp.item) && temp.item.Swappable())
                    {
                        if (temp.item.color == colorItem)
                        {
                            hintItems.Add(temp.item);
                            bRightMatch[1] = 1;
                            rightMatch++;
                        }

                        if (ItemDef.IsPowerGem(node.item) && ItemDef.IsPowerGem(temp.item))
                        {
                            hintItems.Add(node.item);
                            hintItems.Add(temp.item);
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.BOTTOM);
                            return true;
                        }
                    }

                    // With three matching neighbours, the swap goes toward the lone neighbour on
                    // the other axis. Two vertical plus the left one gives LEFT: the left item
                    // moves into the pivot's cell between the vertical pair.
                    if (hintItems.Count == 3)
                    {
                        if (rightMatch > leftMatch && bLeftMatch[0] == 1)
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.LEFT);
                            return true;
                        }
                        else if (rightMatch > leftMatch && bLeftMatch[1] == 1)
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.RIGHT);
                            return true;
                        }
                        else if (rightMatch < leftMatch && bRightMatch[0] == 1)
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.TOP);
                            return true;
                        }
                        else if (rightMatch < leftMatch && bRightMatch[1] == 1)
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.BOTTOM);
                            return true;
                        }
                        else
                        {
                            hintAction = null;
                            hintItems.Clear();
                        }
                    }
                    else if (hintItems.Count == 4)
                    {
                        if (ItemDef.Movable(hintItems[0].node.item))
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.LEFT);
                            hintItems.RemoveAt(1);
                            return true;
                        }
                        else if (ItemDef.Movable(hintItems[1].node.item))
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.RIGHT);
                            hintItems.RemoveAt(0);
                            return true;
                        }
                        else if (ItemDef.Movable(hintItems[2].node.item))
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.TOP);
                            hintItems.RemoveAt(3);
                            return true;
                        }
                        else if (ItemDef.Movable(hintItems[3].node.item))
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.BOTTOM);
                            hintItems.RemoveAt(2);
                            return true;
                        }
                        else
                        {
                            hintAction = null;
                            hintItems.Clear();
                        }
                    }
                    else
                    {
                        hintAction = null;
                        hintItems.Clear();
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same search as GetHintByColor, but the pivots are HP-block nodes, and a hint counts only if
    /// one of its items stands on an HP block. The _checkBlockCall throttle makes it search only on
    /// some calls.
    /// </summary>
    bool GetHintByHPBlock()
    {
        if (_checkBlockCall > 0)
        {
            _checkBlockCall--;
        }

        if (ATKNodes.Count > 0 && _checkBlockCall == 0)
        {

            _checkBlockCall = 3;

            if (ATKNodes.Count == 1)
            {
                _checkBlockCall = 0;
            }

            // 매치 가능한 랜덤 컬러 순서를 미리 얻어서
            LocalShuffle(usingColors);
            List<int> titleColors = new List<int>(objectiveColors);
            titleColors.AddRange(usingColors);

            foreach (var colorItem in titleColors)
            {
                for (int j = 0; j < ATKNodes.Count; j++)
                {
                    Node node = ATKNodes[j];
                    int i = node.i;
                    int j2 = node.j;

                    if (node != null)
                    {
                        if (node.item == null || node.item.Swappable() == false || !ItemDef.Matchable(node.item))
                        {
                            continue;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        // bottom
                        CheckHintNode(GetNode(i + 1, j2), colorItem, true);
                        CheckHintNode(GetNode(i, j2 - 1), colorItem);
                        CheckHintNode(GetNode(i, j2 - 2), colorItem);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.BOTTOM);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        // top
                        CheckHintNode(GetNode(i - 1, j2), colorItem, true);
                        CheckHintNode(GetNode(i, j2 - 1), colorItem);
                        CheckHintNode(GetNode(i, j2 - 2), colorItem);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.TOP);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        // bottom
                        CheckHintNode(GetNode(i + 1, j2), colorItem, true);
                        CheckHintNode(GetNode(i, j2 + 1), colorItem);
                        CheckHintNode(GetNode(i, j2 + 2), colorItem);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.BOTTOM);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        // top
                        CheckHintNode(GetNode(i - 1, j2), colorItem, true);
                        CheckHintNode(GetNode(i, j2 + 1), colorItem);
                        CheckHintNode(GetNode(i, j2 + 2), colorItem);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.TOP);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        // right
                        CheckHintNode(GetNode(i, j2 + 1), colorItem, true);
                        CheckHintNode(GetNode(i - 1, j2), colorItem);
                        CheckHintNode(GetNode(i - 2, j2), colorItem);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.RIGHT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        // right
                        CheckHintNode(GetNode(i, j2 + 1), colorItem, true);
                        CheckHintNode(GetNode(i + 1, j2), colorItem);
                        CheckHintNode(GetNode(i + 2, j2), colorItem);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.RIGHT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        // left
                        CheckHintNode(GetNode(i, j2 - 1), colorItem, true);
                        CheckHintNode(GetNode(i - 1, j2), colorItem);
                        CheckHintNode(GetNode(i - 2, j2), colorItem);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.LEFT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        // left
                        CheckHintNode(GetNode(i, j2 - 1), colorItem, true);
                        CheckHintNode(GetNode(i + 1, j2), colorItem);
                        CheckHintNode(GetNode(i + 2, j2), colorItem);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.LEFT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        // left
                        CheckHintNode(GetNode(i, j2 - 1), colorItem, true);
                        CheckHintNode(GetNode(i, j2 + 1), colorItem);
                        CheckHintNode(GetNode(i, j2 + 2), colorItem);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.LEFT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        // right
                        CheckHintNode(GetNode(i, j2 + 1), colorItem, true);
                        CheckHintNode(GetNode(i, j2 - 1), colorItem);
                        CheckHintNode(GetNode(i, j2 - 2), colorItem);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.RIGHT);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        // top
                        CheckHintNode(GetNode(i - 1, j2), colorItem, true);
                        CheckHintNode(GetNode(i + 1, j2), colorItem);
                        CheckHintNode(GetNode(i + 2, j2), colorItem);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.TOP);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        // bottom
                        CheckHintNode(GetNode(i + 1, j2), colorItem, true);
                        CheckHintNode(GetNode(i - 1, j2), colorItem);
                        CheckHintNode(GetNode(i - 2, j2), colorItem);
                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            hintAction = new HintAction(node.item, SWAP_DIRECTION.BOTTOM);
                            return true;
                        }

                        hintAction = null;
                        hintItems.Clear();

                        int leftMatch = 0;
                        int[] bLeftMatch = new int[2];

                        int rightMatch = 0;
                        int[] bRightMatch = new int[2];

                        Node temp = null;
                        temp = node.Left;
                        if (temp != null && temp.item != null && ItemDef.Matchable(temp.item) && temp.item.Swappable())
                        {
                            if (temp.item.color == colorItem)
                            {
                                hintItems.Add(temp.item);
                                bLeftMatch[0] = 1;
                                leftMatch++;
                            }

                            if (ItemDef.IsPowerGem(node.item) && ItemDef.IsPowerGem(temp.item))
                            {
                                hintItems.Add(node.item);
                                hintItems.Add(temp.item);
                                hintAction = new HintAction(node.item, SWAP_DIRECTION.LEFT);
                                return true;
                            }
                        }

                        temp = node.Right;
                        if (temp != null && temp.item != null && ItemDef.Matchable(temp.item) && temp.item.Swappable())
                        {
                            if (temp.item.color == colorItem)
                            {
                                hintItems.Add(temp.item);
                                bLeftMatch[1] = 1;
                                leftMatch++;
                            }

                            if (ItemDef.IsPowerGem(node.item) && ItemDef.IsPowerGem(temp.item))
                            {
                                hintItems.Add(node.item);
                                hintItems.Add(temp.item);
                                hintAction = new HintAction(node.item, SWAP_DIRECTION.RIGHT);
                                return true;
                            }
                        }

                        temp = node.Top;
                        if (temp != null && temp.item != null && ItemDef.Matchable(temp.item) && temp.item.Swappable())
                        {
                            if (temp.item.color == colorItem)
                            {
                                hintItems.Add(temp.item);
                                bRightMatch[0] = 1;
                                rightMatch++;
                            }

                            if (ItemDef.IsPowerGem(node.item) && ItemDef.IsPowerGem(temp.item))
                            {
                                hintItems.Add(node.item);
                                hintItems.Add(temp.item);
                                hintAction = new HintAction(node.item, SWAP_DIRECTION.TOP);
                                return true;
                            }
                        }

                        temp = node.Bottom;
                        if (temp != null && temp.item != null && ItemDef.Matchable(temp.item) && temp.item.Swappable())
                        {
                            if (temp.item.color == colorItem)
                            {
                                hintItems.Add(temp.item);
                                bRightMatch[1] = 1;
                                rightMatch++;
                            }

                            if (ItemDef.IsPowerGem(node.item) && ItemDef.IsPowerGem(temp.item))
                            {
                                hintItems.Add(node.item);
                                hintItems.Add(temp.item);
                                hintAction = new HintAction(node.item, SWAP_DIRECTION.BOTTOM);
                                return true;
                            }
                        }


                        if (hintItems.Count == 3 && ContainHPInHintNodes())
                        {
                            if (rightMatch > leftMatch && bLeftMatch[0] == 1)
                            {
                                hintAction = new HintAction(node.item, SWAP_DIRECTION.LEFT);
                                return true;
                            }
                            else if (rightMatch > leftMatch && bLeftMatch[1] == 1)
                            {
                                hintAction = new HintAction(node.item, SWAP_DIRECTION.RIGHT);
                                return true;
                            }
                            else if (rightMatch < leftMatch && bRightMatch[0] == 1)
                            {
                                hintAction = new HintAction(node.item, SWAP_DIRECTION.TOP);
                                return true;
                            }
                            else if (rightMatch < leftMatch && bRightMatch[1] == 1)
                            {
                                hintAction = new HintAction(node.item, SWAP_DIRECTION.BOTTOM);
                                return true;
                            }
                            else
                            {
                                hintAction = null;
                                hintItems.Clear();
                            }
                        }
                        else if (hintItems.Count == 4 && ContainHPInHintNodes())
                        {
                            if (ItemDef.Movable(hintItems[0].node.item))
                            {
                                hintAction = new HintAction(node.item, SWAP_DIRECTION.LEFT);
                                hintItems.RemoveAt(1);
                                return true;
                            }
                            else if (ItemDef.Movable(hintItems[1].node.item))
                            {
                                hintAction = new HintAction(node.item, SWAP_DIRECTION.RIGHT);
                                hintItems.RemoveAt(0);
                                return true;
                            }
                            else if (ItemDef.Movable(hintItems[2].node.item))
                            {
                                hintAction = new HintAction(node.item, SWAP_DIRECTION.TOP);
                                hintItems.RemoveAt(3);
                                return true;
                            }
                            else if (ItemDef.Movable(hintItems[3].node.item))
                            {
                                hintAction = new HintAction(node.item, SWAP_DIRECTION.BOTTOM);
                                hintItems.RemoveAt(2);
                                return true;
                            }
                            else
                            {
                                hintAction = null;
                                hintItems.Clear();
                            }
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
    /// Hints the first registered rainbow that still sits on its node and has a neighbour it can
    /// swap with; only the rainbow itself is highlighted.
    /// </summary>
    bool GetHintByRainbow()
    {
        for (int i = 0; i < _rainbowItems.Count; i++)
        {
            Node node = _rainbowItems[i].node;
            if (node != null)
            {
                if (node.item == null)
                {
                    continue;
                }

                if (ItemDef.IsRainBow(node.item))
                {
                    Node temp = null;

                    temp = node.Left;
                    if (temp != null && temp.item != null && ItemDef.RainbowSwappable(temp.item))
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.LEFT);
                        hintItems.Add(node.item);
                        return true;
                    }

                    temp = node.Right;
                    if (temp != null && temp.item != null && ItemDef.RainbowSwappable(temp.item))
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.RIGHT);
                        hintItems.Add(node.item);
                        return true;
                    }

                    temp = node.Top;
                    if (temp != null && temp.item != null && ItemDef.RainbowSwappable(temp.item))
                    {
                        hintAction = new HintAction(node.item, SWAP_DIRECTION.TOP);
                        hintItems.Add(node.item);
                        return true;
                    }

                    temp = node.Bottom;
                    if (temp != null && temp.item != null && ItemDef.RainbowSwappable(temp.item))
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
    /// Hints a random ability item, chosen with UnityRandom, using the CENTER direction. Both
    /// search helpers clear the hint when nothing is found.
    /// </summary>
    bool GetHintByAbility()
    {
        if (_abilities.Count > 0)
        {
            int rand = UnityRandom.Range(0, _abilities.Count);

            hintAction = new HintAction(_abilities[rand], SWAP_DIRECTION.CENTER);
            hintItems.Add(_abilities[rand]);

            return true;
        }

        hintAction = null;
        hintItems.Clear();

        return false;
    }

    /// <summary>
    /// Called through Invoke 0.8 s after a local attack, to sync the damage animation and camera
    /// move.
    /// </summary>
    void OnCreatureDamaged()
    {
        CreatureController.Instance.OnOppDamaged(false);
        CreatureController.Instance.RunCameraMove();
    }

    /// <summary>
    /// Looks up past NONE and PASS_THROUGH tiles to the first real tile. It returns that tile's
    /// item if it can move. If the tile is empty or its item cannot move, it returns the starting
    /// node's own item. With no node above it returns null.
    /// </summary>
    public Item GetUpperItem(Node node)
    {
        Node result = node.Top;
        if (result == null)
        {
            return null;
        }

        if (result.tile.type == TILE_TYPE.NONE || result.tile.type == TILE_TYPE.PASS_THROUGH)
        {
            return GetUpperItem(result);
        }
        else if(result.item != null && ItemDef.Movable(result.item))
        {
            return result.item;
        }

        return node.item;
    }

    /// <summary>
    /// In SeeSaw play, once every block has been cleared, it moves the local character to its next
    /// attack layout and creature and rebuilds the blocks on every node. It then plays the pop-in
    /// and sends the board. It does nothing after game over or when the local character has no
    /// moves left.
    /// </summary>
    public void ReGenerateHpLayer()
    {
        if (state == GAME_STATE.GAME_OVER) { return; }

        // MovesLeft가 0이고 강제 게임 OVER가 아니면 다시 생성하지 않습니다.
        if (_localChar.CurrentMoves <= 0) { return; }

        if (_remainATK <= 0)
        {
            _remainATK = 0;
            _localChar.SetNextAttackLayouts();
            CreatureController.NextLocal(_localChar);

            for (int i = 0; i < Node.MAX_ROW; i++)
            {
                for (int j = 0; j < Node.MAX_COL; j++)
                {
                    int order = NodeOrder(i, j);
                    Vector3 localPosition = NodeLocalPosition(i, j);

                    GenerateAttackLayer(order, localPosition);
                }
            }

            AttackBlockTransition();
            SyncBoard();

            FTUEPopup.Open(FTUEStepGroup.AttackCycle, success => { });
        }
    }

    /// <summary>
    /// Pops in a flying copy over each layout block, staggered so all of them start within 0.5 s:
    /// five blocks start 0.1 s apart, at 0, 0.1, up to 0.4. It reads each node's hp, so
    /// GenerateAttackLayer must have run. It returns the 0.5 s window, not the full animation
    /// length.
    /// </summary>
    public float AttackBlockTransition()
    {
        float playtime = 0.5f;
        float fAppearingTime = 0f;

        float delayTotal = 0.5f;
        float delay = delayTotal / _localChar.CurrentAttackBlock;

        // In SeeSaw play, the current creature's team icon and power-up icon grow to 2.15x and
        // shrink back after the window.
        if (_localChar.CurrentCreatureIndex != -1 && PlayManager.IsSeeSawPlay == true)
        {
            GameObject icon = UIController.Instance.newLocalTeamSlots[_localChar.CurrentCreatureIndex].gameObject;
            GameObject iconPowerUp = PowerUpController.Instance.powerUpItems[_localChar.CurrentCreatureIndex].gameObject;

            icon.transform.SetAsLastSibling();
            icon.transform.DOScale(new Vector2(2.15f, 2.15f), 0.25f).SetEase(Ease.OutSine);
            icon.transform.DOScale(new Vector2(1f, 1f), 0.5f).SetDelay(delayTotal);

            iconPowerUp.transform.SetAsLastSibling();
            iconPowerUp.transform.DOScale(new Vector2(2.15f, 2.15f), 0.25f).SetEase(Ease.OutSine);
            iconPowerUp.transform.DOScale(new Vector2(1f, 1f), 0.5f).SetDelay(delayTotal);
        }

        SpriteRenderer srSample = CachedResources.Load<SpriteRenderer>(HPData.GetAttackPrefab(ATTACK_TYPE.ATTACK_CREATURE1));
        for(int i = 0; i < _localChar.currentAttackLayouts.Count; i++)
        {
            if(_localChar.currentAttackLayouts[i] > 0)
            {
                Node parentNode = GetNode(i);
                if(parentNode == null) { continue; }

                GameObject goHP = SproutObjectPool.Get(1);
                if (goHP)
                {
                    Vector3 parentPosition = parentNode.hp.transform.position;
                    goHP.transform.position = parentPosition;
                    goHP.transform.localScale = Vector3.zero;

                    SpriteRenderer sr = goHP.GetComponent<SpriteRenderer>();
                    sr.sprite = srSample.sprite;
                    sr.color = new Color(1f, 1f, 1f, 0f);

                    Singleton<AudioManager>.Instance.HPAppearingAudio();

                    // Scaling from zero to zero only waits out this block's stagger. Then the
                    // sprite fades in over 0.45 s after 0.05 s and eases out to full size over 0.5
                    // s, and the real block bounces before the copy returns to the pool.
                    LeanTween.scale(goHP, Vector3.zero, delay)
                        .setDelay(fAppearingTime)
                        .setOnComplete(
                            delegate ()
                            {
                                sr.DOFade(1f, playtime * 0.9f).SetDelay(playtime * 0.1f);

                                LeanTween.scale(goHP, Vector3.one, playtime)
                                    .setEase(LeanTweenType.easeOutBack)
                                    .setOnComplete(() => {
                                        if (parentNode != null)
                                        {
                                            parentNode.hp.Bounce();
                                        }

                                        SproutObjectPool.Release(goHP);
                                    });
                            }
                        );


                    fAppearingTime += delay;
                }
            }
        }

        return delayTotal;
    }

    /// <summary>
    /// Tutorial focus on attack blocks: it locks swaps, shows the mask and lifts each block into
    /// the Item sorting layer at order 2 above it. Passing false restores the HPBlock layer at
    /// order 0.
    /// </summary>
    public void SetAttackNodeFTUE(bool bActive)
    {
        if (bActive)
        {
            SwapLock.FTUELock = true;
            goFTUEMask.SetActive(true);
            for (int i = 0; i < ATKNodes.Count; i++)
            {
                ATKNodes[i].hp.SetSortOrder("Item", 2);
                ATKNodes[i].hp.SetFade(true);
            }
        }else
        {
            SwapLock.FTUELock = false;
            goFTUEMask.SetActive(false);
            for (int i = 0; i < ATKNodes.Count; i++)
            {
                ATKNodes[i].hp.SetSortOrder("HPBlock", 0);
                ATKNodes[i].hp.SetFade(false);
            }
        }
    }

    /// <summary>
    /// Both helpers act on the item at (i, j) and expect that node to hold one.
    /// </summary>
    public void SetSortingOrder(int i, int j, int order)
    {
        GetNode(i, j).item.SetSortingOrder(order);
    }

    public void OnDoSwapItem(int i, int j, SWAP_DIRECTION dir)
    {
        GetNode(i, j).item.DoSwap(dir);
    }

    /// <summary>
    /// Counts down the blocks and cheers when none remain. In SeeSaw play each block adds
    /// CurrentAttack * _timeMultiplier, truncated, to the pending damage: 30 at 1.5 adds 45, shown
    /// at the block's node.
    /// </summary>
    public void OnHPBlockExplode(int index)
    {
        if (state == GAME_STATE.GAME_OVER) { return; }

        _remainATK--;
        if(_remainATK <= 0)
        {
            CheerPopup.Open("Nice!", 2f);
        }

        if (PlayManager.IsSeeSawPlay)
        {
            int nAttack = _localChar.CurrentAttack;
            int nSendDamage = (int)(nAttack * _timeMultiplier);
            _sendDamage += nSendDamage;

            if (nSendDamage > 0)
            {
                UIController.Instance.ShowDamage(_sendDamage, nSendDamage, _nodes[index].itemPosition);
            }
        }
    }

    /// <summary>
    /// Only a PvP match still in progress goes back to the lobby with the timeout warning.
    /// </summary>
    void OnNetworkClose()
    {
        if (NetworkManager.Instance == null)
        {
            return;
        }
        // PvP
        if (PlayManager.CurrentMode == PLAY_TYPE.PVP && state != GAME_STATE.GAME_OVER)
        {
            LobbyStage.WarningStr = "You left the match mid game due to input timeout.";
            SceneLoading.MoveLobby(2);
        }
    }

    /// <summary>
    /// Routes server packets by protocol; protocols not listed are ignored.
    /// </summary>
    private void OnPacket(SCPacket packet)
    {
        switch ((GCProtocol)packet.proto)
        {
            case GCProtocol.GC_GAME_START_NOTI:
                _GC_GAME_START_NOTI(packet);
                break;
            case GCProtocol.GC_CREATE_ABILITY_NOTI:
                _GC_CREATE_ABILITY_NOTI(packet);
                break;
            case GCProtocol.GC_PLAYER_STATE_NOTI:
                _GC_PLAYER_STATE_NOTI(packet);
                break;
            case GCProtocol.GC_SHUFFLE_BOARD_NOTI:
                _GC_SHUFFLE_BOARD_NOTI(packet);
                break;
            case GCProtocol.GC_POWERUP_ATTACK_NOTI:
                _GC_POWERUP_ATTACK_NOTI(packet);
                break;
            case GCProtocol.GC_LEAVE_GAME_RES:
                _GC_LEAVE_GAME_RES(packet);
                break;
            case GCProtocol.GC_GAME_CHAT_NOTI:
                _GC_GAME_CHAT_NOTI(packet);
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
            case GCProtocol.GC_USER_LIST_NOTI:
                _GC_USER_LIST_NOTI(packet);
                break;
        }
    }

    /// <summary>
    /// Starts the match. The start tick seeds both UnityRandom and the shared generator. Characters
    /// are split into local and opponent by user id. Opponents with charId 999 take the AI path.
    /// Then the controllers are set up, the board is built from the packet's items and cleared of
    /// ready matches, and the countdown starts. Characters must be set before GenerateBoard, which
    /// reads _localChar.
    /// </summary>
    private void _GC_GAME_START_NOTI(SCPacket pkt)
    {
        GC_StartGameNoti packet = pkt as GC_StartGameNoti;

        UnityRandom.Seed(packet.startTick);
        RNG = RandomUtil.CreateRNG(packet.startTick);

        for (ushort i = 0; i < packet.chars.Count; i++)
        {
            if (AccountManager.IsLocalPlayer(packet.chars[i].userId))
            {
                _localChar = packet.chars[i];
            }
            else
            {
                _oppChar = packet.chars[i];
            }
        }

        if(_oppChar.charId == 999)
        {
            if(PlayManager.CurrentMode == PLAY_TYPE.PVE)
            {
                _oppChar.userName = PvEData.Current.OppName;
            }
            else
            {
                _oppChar.userName = AiData.GetRandomAIName();
            }

            if (PlayManager.CurrentMode == PLAY_TYPE.PVP)
            {
                AiData.Current = AiData.GetRandomPvPAI();

                // PvP AI medal: the range is cut into tenths and the tier raises the floor. Min
                // 1000, max 2000, tier 3 gives a gap of 100 and a medal drawn from 1300 up to
                // 2000.
                int gap = (PvPData.Current.elo_range_max - PvPData.Current.elo_range_min) / 10;
                int min = gap * AiData.Current.tier;
                _oppChar.medal = UnityRandom.Range(PvPData.Current.elo_range_min + min, PvPData.Current.elo_range_max);
            }
            else if(PlayManager.CurrentMode == PLAY_TYPE.PVP_QUALIFY)
            {
                AiData.Current = PvEData.Current.aiData;

                _oppChar.medal = UnityRandom.Range(PvPData.Current.elo_range_min, PvPData.Current.elo_range_max);
            }

            if (PlayManager.IsSeeSawDuel == false)
            {
                int nByteAttack = 0;
                for (int i = 0; i < PvEData.Current.objectives.Count; i++)
                {
                    PvEObjective db = PvEData.Current.objectives[i];

                    nByteAttack += db.count;
                }
            }

            PlayManager.WithAI = true;
        }
        else
        {
            PlayManager.WithAI = false;
        }

        CreatureController.Instance.InitCreatures(_localChar, _oppChar);
        UIController.Instance.Init(_localChar, _oppChar);
        PowerUpController.Instance.Init(_localChar.userCreatures);


        AccountManager.SetGameRoomIndex();

        SetState(GAME_STATE.PREPARING_LEVEL);
        GenerateBoard(packet.boardItems);
        GenerateNoMatches();

        StartCoroutine(RunCountdown1());
    }

    /// <summary>
    /// Applies the server's score and damage for the local character only, and ignores packets
    /// after game over. It plays the attack with a delayed damage reaction and, in duels, updates
    /// moves and clears blocks at zero. It then checks for a win, or a turn loss when MovesLeft - 1
    /// is at most 0, so 1 move left already counts as out.
    /// </summary>
    private void _GC_PLAYER_STATE_NOTI(SCPacket pkt)
    {
        GC_PlayerStateNoti packet = pkt as GC_PlayerStateNoti;

        if (state == GAME_STATE.GAME_OVER) return;

        if (IsLocalPlayer(packet.charId))
        {
            _localChar.CurrentScore = packet.nScore;
            _localChar.AddPoint(packet.nDamage);
            
            if (packet.nDamage > 0)
            {
                UIController.Instance.UpdateLocalPoint(packet.nScore, packet.nDamage);
            }

            CreatureController.Instance.OnLocalAttack();
            Invoke("OnCreatureDamaged", 0.8f);

            if (PlayManager.IsSeeSawDuel)
            {
                if(_localChar.CurrentMoves != packet.nMoves)
                {
                    // The moves-left popup shows only for 1 to 3 remaining moves.
                    if(packet.nMoves < 4 && packet.nMoves > 0)
                    {
                        MoveLeftPopup.Open(packet.nMoves);
                    }

                    _localChar.CurrentMoves = packet.nMoves;
                    UIController.Instance.UpdateMoves();

                    if (_localChar.CurrentMoves <= 0)
                    {
                        DestroyAllATKs();

                        if (_oppChar.CurrentMoves > 0 && _localChar.CurrentScore > _oppChar.CurrentScore)
                        {
                            MovesCompletePopup.Open("Well Done!");
                        }
                    }
                }
            }

            if (IsLevelCompleted())
            {
                StartCoroutine("RunSendLocalWin");
            }
            else if (PlayManager.LimitType == LIMIT_TYPE.TURN && PlayManager.MovesLeft - 1 <= 0)
            {
                StartCoroutine("RunSendOppWin");
            }
        }
    }

    private void _GC_SHUFFLE_BOARD_NOTI(SCPacket pkt)
    {
        GC_ShuffleBoardNoti packet = pkt as GC_ShuffleBoardNoti;

        // A shuffle from the server always opens the no-match popup.
        if (IsLocalPlayer(packet.charId))
        {
            StartCoroutine(RunNoMatches(true));
        }
    }

    private void _GC_CREATE_ABILITY_NOTI(SCPacket pkt)
    {
        GC_CreateAbilityNoti packet = pkt as GC_CreateAbilityNoti;

        if (IsLocalPlayer(packet.charId))
        {
            // The ability appears on the next generated item; queued indexes are used oldest
            // first.
            _queueAbilities.Add(packet.index);
        }
    }

    /// <summary>
    /// A power-up from the local character applies its effect by code: gem recolors use colors 1 to
    /// 6 for 108 to 113, and color destruction covers 119 to 123 and 125. Power-ups from the other
    /// character are queued as obstacles and placed at once only when the board is idle; otherwise
    /// they wait until the end of the cascade.
    /// </summary>
    private void _GC_POWERUP_ATTACK_NOTI(SCPacket pkt)
    {
        GC_PowerUpAttackNoti packet = pkt as GC_PowerUpAttackNoti;

        if (IsLocalPlayer(packet.charId))
        {
            switch (packet.nPowerUp)
            {
                case 102:
                    ShuffleBoard();
                    break;

                case 103:
                    CheckUserSwap(true, 3);
                    break;

                case 124:
                    GenerateColorBomb(packet.nColor, packet.nValue);
                    break;

                case 118:
                    GenerateColorSweep(packet.nColor, packet.nValue);
                    break;

                case 135:
                    GenerateRainbow(packet.nColor, packet.nValue);
                    break;

                case 108:
                    GenerateRandomGems(1, packet.nColor, packet.nValue);
                    break;

                case 109:
                    GenerateRandomGems(2, packet.nColor, packet.nValue);
                    break;

                case 110:
                    GenerateRandomGems(3, packet.nColor, packet.nValue);
                    break;

                case 111:
                    GenerateRandomGems(4, packet.nColor, packet.nValue);
                    break;

                case 112:
                    GenerateRandomGems(5, packet.nColor, packet.nValue);
                    break;

                case 113:
                    GenerateRandomGems(6, packet.nColor, packet.nValue);
                    break;

                case 101:
                    ApplyBreak1Skill();
                    break;

                case 106:
                    DestroyCleanse();
                    break;

                case 119:
                    DestroyColorGem(1, packet.nValue);
                    break;

                case 120:
                    DestroyColorGem(2, packet.nValue);
                    break;

                case 121:
                    DestroyColorGem(3, packet.nValue);
                    break;

                case 122:
                    DestroyColorGem(4, packet.nValue);
                    break;

                case 123:
                    DestroyColorGem(5, packet.nValue);
                    break;

                case 125:
                    DestroyColorGem(6, packet.nValue);
                    break;

                case 134:
                    RestoreAttackLayouts(packet.nColor, packet.nValue);
                    break;
            }
        }
        else
        {
            _obstacleAttacks.Add(packet);

            if (IsMatchEnd)
            {
                GenerateRandomObstacles();
            }
        }
    }

    private void _GC_GAME_CHAT_NOTI(SCPacket pkt)
    {
        GC_GameChatNoti packet = pkt as GC_GameChatNoti;
        // Only the opponent's chat messages are shown.
        if (IsLocalPlayer(packet.charId) == false)
        {
            ChatPopup.Recv(packet.nChatType);
        }
    }

    private void _GC_CREATURE_KILL_NOTI(SCPacket pkt)
    {
    }

    private void _GC_SYNC_BOARD_NOTI(SCPacket pkt)
    {
        GC_SyncBoardNoti packet = pkt as GC_SyncBoardNoti;

        // Rebuilds the shared generator from the new tick, so later shuffles and picks follow the
        // server's sequence.
        if (IsLocalPlayer(packet.charId))
        {
            RNG = RandomUtil.CreateRNG(packet.startTick);
        }
    }

    /// <summary>
    /// Ends the match for both results: GAME_OVER blocks most later actions, and greyscale is
    /// switched off before the result sequence.
    /// </summary>
    private void _GC_PLAYER_WIN_NOTI(SCPacket pkt)
    {
        GC_PlayerWinNoti packet = pkt as GC_PlayerWinNoti;

        Debug.Log("_GC_PLAYER_WIN_NOTI");

        SetState(GAME_STATE.GAME_OVER);
        UIController.Instance.CloseTimer();
        Configure.IsGreyScale = false;

        if (IsLocalPlayer(packet.charId))
        {
            StartCoroutine(RunEndMatch(true));
        }
        else
        {
            StartCoroutine(RunEndMatch(false));
        }
    }


    /// <summary>
    /// End sequence. It closes popups and plays the win or lose effect. It waits at least 1 s, then
    /// polls until nothing is being destroyed or dropped. On a PvE win, leftover moves or time
    /// become bonus specials. Then the finale runs, the board clears and shrinks, and the result
    /// popup opens.
    /// </summary>
    IEnumerator RunEndMatch(bool bLocalWin)
    {
        yield return new WaitForEndOfFrame();

        if (UIController.IsMinimapOpen)
        {
            UIController.Instance.OnMinimapPressed();
        }

        AttackPopup.HideAll();
        BasePopup<AttackPopup>.Close();

        if (BasePopup<BlightTilePopup>.IsOpen) {
            BasePopup<BlightTilePopup>.Close();
        }

        if (BasePopup<MovesCompletePopup>.IsOpen) {
            BasePopup<MovesCompletePopup>.Close();
        }

        if (BasePopup<ObjectivePopup>.IsOpen) {
            BasePopup<ObjectivePopup>.Close();
        }

        if (BasePopup<TimeLeftPopup>.IsOpen) {
            BasePopup<TimeLeftPopup>.Close();
        }

        if (BasePopup<MoveLeftPopup>.IsOpen) {
            BasePopup<MoveLeftPopup>.Close();
        }

        if (BasePopup<WarningPopup>.IsOpen) {
            BasePopup<WarningPopup>.Close();
        }


        if (bLocalWin)
        {
            fxPVEMatchWin.SetActive(true);
        }
        else
        {
            fxPVEMatchLose.SetActive(true);
        }

        CreatureController.Instance.OnMatchEndAnimation(bLocalWin);
        PowerUpController.Instance.Hide();
        UIController.Instance.Hide();
        yield return new WaitForSeconds(1f);

        while (destroyingItems > 0 || droppingItems > 0)
        {
            yield return new WaitForSeconds(1.0f);
        }

        if (UIController.IsMinimapOpen)
        {
            OpponentStage.Instance.ToggleCamera();
        }

        if (PlayManager.IsPvE)
        {
            if (bLocalWin)
            {
                if (PlayManager.LimitType == LIMIT_TYPE.TURN)
                {
                    Debug.LogFormat("#####[PVE WIN]#### Turn {0}/{1}", PlayManager.MovesLeft, PvEData.Current.limit_variable);
                    Debug.LogFormat("*****[PVE WIN]***** Time {0}", PlayManager.MatchDuration);
                }
                else if (PlayManager.LimitType == LIMIT_TYPE.TIME)
                {
                    Debug.LogFormat("#####[PVE WIN]#### Time {0}/{1}", PlayManager.CurrentTimeLeft, PvEData.Current.limit_variable);
                }
            }
            else
            {
                for (int i = 0; i < PvEData.Current.objectives.Count; i++)
                {
                    Debug.LogFormat("#####[PVE LOSE]#### {0}", UIController.Instance.GetObjective(i).GetStatus());
                }
            }
        }

        if (bLocalWin && PlayManager.IsPvE == true)
        {
            if (PlayManager.LimitType == LIMIT_TYPE.TURN)
            {
                // Each leftover move becomes a random color bomb or sweep, 0.15 s apart, counting
                // MovesLeft down to zero.
                int nCount = PlayManager.MovesLeft;
                for (int i = 0; i < nCount; i++)
                {
                    if (UnityRandom.Range(0, 2) == 0)
                    {
                        GenerateColorBomb(0, 1);
                    }
                    else
                    {
                        GenerateColorSweep(0, 1);
                    }

                    PlayManager.MovesLeft--;
                    if (PlayManager.MovesLeft < 0)
                    {
                        PlayManager.MovesLeft = 0;
                    }

                    UIController.Instance.UpdateMoves();

                    yield return new WaitForSeconds(0.15f);
                }
            }
            else if (PlayManager.LimitType == LIMIT_TYPE.TIME && PlayManager.IsSeeSawDuel == false)
            {
                // One bonus per full 10 s left: 47 s gives 4, and the leftover time is then set to
                // zero.
                int nCount = (int)PlayManager.CurrentTimeLeft / 10;
                for (int i = 0; i < nCount; i++)
                {
                    if (UnityRandom.Range(0, 2) == 0)
                    {
                        GenerateColorBomb(0, 1);
                    }
                    else
                    {
                        GenerateColorSweep(0, 1);
                    }

                    PlayManager.PvETimeLeft -= 10f;
                    UIController.Instance.SetTimer();
                    yield return new WaitForSeconds(0.15f);
                }

                PlayManager.PvETimeLeft = 0;
                UIController.Instance.SetTimer();
            }
            else if (PlayManager.IsSeeSawDuel == true && PlayManager.IsDuelOverTime == false)
            {
                int nCount = (int)PlayManager.CurrentTimeLeft / 10;
                for (int i = 0; i < nCount; i++)
                {
                    if (UnityRandom.Range(0, 2) == 0)
                    {
                        GenerateColorBomb(0, 1);
                    }
                    else
                    {
                        GenerateColorSweep(0, 1);
                    }

                    PlayManager.DuelPlayTimeLeft -= 10f;
                    UIController.Instance.SetTimer();
                    yield return new WaitForSeconds(0.15f);
                }

                PlayManager.DuelPlayTimeLeft = 0;
                UIController.Instance.SetTimer();
            }

            // The finale detonates the specials created above, so it must follow the bonus loop.
            yield return StartCoroutine(RunFinaleMatch());
        }

        foreach (UIPowerupPrompt up in PowerUpController.Instance.prompts)
        {
            if (up != null)
            {
                up.CloseRun();
            }
        }

        yield return new WaitForSeconds(0.5f);

        yield return StartCoroutine(RunClearBoard());

        if (PlayManager.IsSeeSawDuel)
        {
            yield return new WaitForSeconds(0.5f);

            UIController.HideUI();

            yield return new WaitForSeconds(0.5f);
        }

        UIController.Instance.goDamage.transform.DOScale(Vector3.zero, 0.8f).SetEase(Ease.OutQuint);

        transform.DOScale(Vector3.zero, 0.8f).SetEase(Ease.OutQuint).SetDelay(0.3f).OnComplete(() =>
        {
            UIController.Instance.goDamage.SetActive(false);
            boardCam.enabled = false;
        });

        yield return new WaitForSeconds(0.8f);

        if(PlayManager.IsPvE)
        {
            ResultPvEPopup.Open(_localChar, _oppChar, bLocalWin);
        }
        else
        {
            ResultWinPopup.Open(_localChar, _oppChar, bLocalWin);
        }
    }

    /// <summary>
    /// Blocks further FindMatches calls, then detonates every power gem and rainbow in board order,
    /// each rainbow also clearing a random gem color. It waits destroyTime after each. It then runs
    /// one direct DestroyMatches, because FindMatches is now blocked, then a final Drop.
    /// </summary>
    IEnumerator RunFinaleMatch()
    {
        _isFinaleMatches = true;

        for (int i = 0; i < _nodes.Count; i++)
        {
            if (_nodes[i].item != null)
            {
                if (ItemDef.IsPowerGem(_nodes[i].item) || ItemDef.IsRainBow(_nodes[i].item))
                {
                    if (ItemDef.IsRainBow(_nodes[i].item))
                    {
                        DestroyRainbow(ItemDef.GetColor(PowerUpController.Instance.GetRandomGem()));
                    }

                    _nodes[i].item.DestroyItem();
                    yield return new WaitForSeconds(Configure.Instance.destroyTime);
                }
            }
        }

        yield return StartCoroutine(DestroyMatches());

        Drop();

        yield return new WaitForSeconds(1.5f);
    }

    private void _GC_LEAVE_GAME_RES(SCPacket rPacket)
    {

    }

    /// <summary>
    /// When the user list shrinks to one, the match goes on against AI: the opponent takes charId
    /// 999 and the opponent stage switches to AI play.
    /// </summary>
    private void _GC_USER_LIST_NOTI(SCPacket pkt)
    {
        GC_UserListNoti packet = pkt as GC_UserListNoti;

        Debug.LogFormat("_GC_USER_LIST_NOTI UserCount={0}", packet.userList.Count);

        if (packet.userList.Count == 1)
        {
            PlayManager.WithAI = true;

            _oppChar.charId = 999;
            OpponentStage.Instance.ChangeAIPlay();
        }
    }
}
