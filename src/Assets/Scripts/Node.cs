/*
 * Represents one cell of the play grid: it holds the tile, HP block, item and obstacle at a row
 * and column, links to its up-to-eight neighbours, and contains the logic that creates, swaps and
 * refills items there. SetNeighbor must run before any neighbour-based member, because the match
 * searches walk Left/Right/Top/Bottom recursively and the 3x3 lists are read from _arounds. For
 * refilling, GetSourceNode walks upward to find the nearest cell whose movable item can fall here,
 * GetMovePath records the cells passed on the way, and sourcePath with GetSourcePath turns a
 * gathered path into world positions. Items are created through GenerateItem and InstantiateItem,
 * which pick a prefab by item category, take an object from the pool and link it to this node and
 * the stage. ChangeItem decides whether the current item can be reconfigured in place or must be
 * replaced. HP blocks drop one level per hit in HpExplode and leave the stage's ATK node list when
 * they break.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.Analytics;
using System.Linq;
using UnityPooler;

public class Node : MonoBehaviour{

    [Header("Variables")]
    public PlayStage board;
    /// <summary>
    /// World position of this cell's item, cached whenever an item is instantiated here. Spawn
    /// effects, flying obstacles and movement paths all target it.
    /// </summary>
    public Vector3 itemPosition;

    /// <summary>
    /// Per-layer contents of the cell, each of which may be null. An obstacle can sit on the node
    /// itself or on its item (item.obstacle), and MoveObstacle handles both cases.
    /// </summary>
    public Tile tile;
    public HPBlock hp;
    public Item item;
    public Obstacle obstacle;

    [Header("Index")]
    public int i;
    public int j;
    /// <summary>
    /// Key for the match dictionaries, so each cell is counted at most once; it is also passed to
    /// the stage when an HP block is hit.
    /// </summary>
    public int order;

    /// <summary>
    /// When set, GetSourceNode lets an empty top cell with no diagonal cells above act as its own
    /// source.
    /// </summary>
    public bool IsTop = false;
    public bool IsBottom = false;

    //길찾기 변수
    public Node sourceNode;
    public List<Node> sourcePath = new List<Node>();

    //추가 SetNeighbor가 호출될때 현재 노드를 포함한 8방향 추가
    private List<Node> _arounds = new List<Node>();

    /// <summary>
    /// Grid size shared by all nodes. OrderOnBoard uses MAX_COL as the row stride.
    /// </summary>
    public static int MAX_ROW = 8;
    public static int MAX_COL = 8;
    public const int Player = 1, AI = SproutCharacter.AI_CHAR_ID;

    //이동경로를 Item찾기(FindSource)를 통해 실행됨
    public List<Vector3> GetSourcePath()
    {
        List<Vector3> nodeList = new List<Vector3>();

        // The stored list is reversed in place before mapping, so it stays reversed afterwards,
        // and a second call returns the opposite order. Example: sourcePath [A, B, C] yields the
        // positions of C, B, A.
        sourcePath.Reverse();

        for (int n = 0; n < sourcePath.Count; n++)
        {
            nodeList.Add(sourcePath[n].itemPosition);
        }

        return nodeList;
    }

    public void AddSourcePath(List<Node> newSourcePath)
    {
        // Joins path segments that share an end cell. When the current last node equals the new
        // first node, the old copy is dropped so the junction appears once. Example: [A, B] + [B,
        // C] gives [A, B, C]. An empty new list leaves the path unchanged.
        if (newSourcePath.Count > 0 && sourcePath.Count > 0)
        {
            if (sourcePath[sourcePath.Count - 1] == newSourcePath[0])
            {
                sourcePath.RemoveAt(sourcePath.Count - 1);
            }
        }

        sourcePath.AddRange(newSourcePath);
    }

    /// <summary>
    /// Null at grid edges, and set only through SetNeighbor.
    /// </summary>
    public Node Top { get; private set; }
    public Node Bottom { get; private set; }
    public Node Left { get; private set; }
    public Node Right { get; private set; }
    public Node TopLeft { get; private set; }
    public Node TopRight { get; private set; }
    public Node BottomLeft { get; private set; }
    public Node BottomRight { get; private set; }

    public void SetNeighbor(Node t, Node b, Node l, Node r, Node tl, Node tr, Node bl, Node br)
    {
        Top = t;
        Bottom = b;
        Left = l;
        Right = r;
        TopLeft = tl;
        TopRight = tr;
        BottomLeft = bl;
        BottomRight = br;

        // Only non-null neighbours enter _arounds, so edge cells get fewer than nine entries. A
        // corner cell has three neighbours plus itself, which gives four.
        if (t != null)
        {
            _arounds.Add(t);
        }

        if (b != null)
        {
            _arounds.Add(b);
        }

        if (l != null)
        {
            _arounds.Add(l);
        }

        if (r != null)
        {
            _arounds.Add(r);
        }

        if (tl != null)
        {
            _arounds.Add(tl);
        }

        if (tr != null)
        {
            _arounds.Add(tr);
        }

        if (bl != null)
        {
            _arounds.Add(bl);
        }

        if (br != null)
        {
            _arounds.Add(br);
        }

        _arounds.Add(this);
    }

    //상하좌우 대각선 구슬 얻기
    public List<Item> ItemAround4
    {
        get
        {
            List<Item> aroundItems = new List<Item>();

        
            // A missing neighbour is skipped, but a neighbour with no item still adds a null
            // entry, so callers must expect nulls.
            if (Top != null)
            {
                aroundItems.Add(Top.item);               
            }

            if (Bottom != null)
            {
                aroundItems.Add(Bottom.item);
            }

            if (Left != null)
            {
                aroundItems.Add(Left.item);
            }

            if (Right != null)
            {
                aroundItems.Add(Right.item);
            }

            return aroundItems;
        }
    }

    public List<Item> ItemAround9
    {
        get
        {
            List<Item> aroundItems = new List<Item>();
            
            // Works like ItemAround4 but over _arounds, so it includes the diagonals and this
            // node's own item as the last entry. Entries may be null.
            for (int i = 0; i < _arounds.Count; i++)
            {
                aroundItems.Add(_arounds[i].item);
            }

            return aroundItems;
        }
    }

    public List<Node> NodeAround9
    {
        get
        {
            // Returns the live list rather than a copy, so changing the result changes this node's
            // neighbourhood.
            return _arounds;
        }
    }

    public bool HasObstacleGuard
    {
        get
        {
            // The obstacle counts as a guard only while its guard component is enabled. HpExplode
            // returns early whenever this is true.
            if (obstacle != null && obstacle.guard.enabled)
            {
                return true;
            }

            return false;
        }
    }

    //Board에서  아이템 생성
    public Item GenerateItem(ITEM_TYPE itemType)
    {
        // GEM_RANDOM is resolved first, so the prefab choice and stage registration below always
        // see a concrete type.
        if (itemType == ITEM_TYPE.GEM_RANDOM)
        {
            itemType = SceneSingleton<PowerUpController>.Instance.GetRandomItem();
        }

        Item newItem = InstantiateItem(itemType);
        // Rainbow and ability items are also registered with the stage. UpdateMask runs after
        // every creation, whatever the type.
        if (ItemDef.IsRainbow(itemType))
        {
            SceneSingleton<PlayStage>.Instance.AddRainBow(newItem);
        }
        else if (ItemDef.IsAbility(itemType))
        {
            SceneSingleton<PlayStage>.Instance.AddAbility(newItem);
        }

        SceneSingleton<PlayStage>.Instance.UpdateMask();
        return newItem;
    }

    private Item InstantiateItem(ITEM_TYPE itemType)
    {
        GameObject gameObj =null;
        // The checks run in order, rainbow first and then ability and the bomb, column and row
        // power gems. Every other type falls back to the plain gem prefab and is set up further
        // down.
        if (ItemDef.IsRainbow(itemType))
        {
            gameObj = Resources.Load<GameObject>(Configure.Rainbow());
        }
        else if (ItemDef.IsAbility(itemType))
        {
            gameObj = Resources.Load<GameObject>(Configure.Ability());
        }
        else if (ItemDef.IsBombPower(itemType))
        {
            gameObj = Resources.Load<GameObject>(Configure.PowerGemBomb());
        }
        else if (ItemDef.IsColPower(itemType))
        {
            gameObj = Resources.Load<GameObject>(Configure.PowerGemCol());
        }
        else if (ItemDef.IsRowPower(itemType))
        {
            gameObj = Resources.Load<GameObject>(Configure.PowerGemRow());
        }
        else
        {
            gameObj = Resources.Load<GameObject>(Configure.Gem());
        }

        // If the pool gives nothing, the method returns null and this.item keeps its previous
        // value.
        var newItemObj = GameObjectPool.Get(gameObj);
        if (newItemObj != null)
        {
            // Post-increment takes the current counter and then advances it, so each created item
            // gets a distinct number, which is also used in its name.
            int itemNo = Item.ITEM_NO++;

            //stage에 등록
            newItemObj.transform.SetParent(gameObject.transform);
            newItemObj.name = string.Format("Item {0}", itemNo);
            // The local position is set after parenting, so it is relative to this node. The
            // resulting world position is then cached in itemPosition.
            newItemObj.transform.localPosition = board.NodeLocalPosition(i, j);
            this.itemPosition = newItemObj.transform.position;

            //node에 등록
            this.item = newItemObj.GetComponent<Item>();
            item.itemNo = itemNo;
            item.node = this;
            item.board = board;
            
            //아이템 설정(생성된 오브젝트 프리팹에 맞게)
            if (ItemDef.IsObstacle(itemType))
            {
                item.SetObstacle(itemType);
            }
            else if (ItemDef.IsZapped(itemType))
            {
                item.SetZapGem(itemType);
            }
            else if(ItemDef.IsAbility(itemType))
            {
                return item;
            }
            else
            {
                item.SetGeneral(itemType);
                // The particle colour is set only when the prefab actually has effect particles.
                if (item.fxParticles.Length > 0)
                {
                    item.SetParticleColor(itemType);
                }
            }

            return item;
        }

        return null;
    }

    //장애물 생성 --------------------------------------------------
    //장애물 -> 구슬 (Step7>Step8에서 부활함)
    public void ChangeToObstacle(ITEM_TYPE obsType, int nPowerColor = 0, Node originNode = null)
    {
        // The item is swapped synchronously here. The coroutine only plays a flying visual from
        // the pool, which is released after 0.5 s and never becomes the item.
        ChangeItem(obsType);
        StartCoroutine(RunChangeToObstacle(obsType, nPowerColor, originNode));
    }

    IEnumerator RunChangeToObstacle(ITEM_TYPE obsType, int nPowerColor, Node originNode)
    {
        var newItemObj = SproutObjectPool.Get("Prefabs/FlyingItems/flying_obstacle");

        if (newItemObj != null)
        {
            var flyingObstacle = newItemObj.GetComponent<FlyingObstacle>();

            if (flyingObstacle != null)
            {
                flyingObstacle.SetType(obsType);
            }
            
            //장애물 생성 이펙트 보여주기
            _ShowSpawnEffect(this.itemPosition, nPowerColor);

            // Fire obstacles that have an origin cell fly from that cell to here in 0.2 s. All
            // others start 2 units back along Vector3.forward and slide to z = 0. Both start at
            // scale 3 and shrink to 1 over 0.2 s.
            if (obsType == ITEM_TYPE.OBSTACLE_FIRE && originNode != null)
            {
                newItemObj.transform.position = originNode.itemPosition;
                newItemObj.transform.localScale = Vector3.one * 3.0f;
                LeanTween.move(newItemObj, this.itemPosition, 0.2f);
            }
            else
            {
                newItemObj.transform.position = this.itemPosition - (Vector3.forward * 2.0f);
                newItemObj.transform.localScale = Vector3.one * 3.0f;
                LeanTween.moveZ(newItemObj, 0, 0.2f);
            }

            newItemObj.transform.DOScale(1.0f, 0.2f);
            yield return new WaitForSeconds(0.5f);
            SproutObjectPool.Release(newItemObj);
        }
    }
    
    public void AddHP(int nPowerColor, HP_TYPE hpType)
    {
        // The HP block is instantiated rather than taken from the pool, and it is later removed
        // with Destroy in HpExplode or DestroyATK. The new block replaces the hp reference.
        GameObject hp_node = Instantiate(CachedResources.Load<GameObject>(HPData.GetPrefab(hpType)));
        if (hp_node)
        {
            //스테이지에 추가
            hp_node.transform.SetParent(transform);
            hp_node.name = "HP";
            hp_node.transform.position = this.itemPosition;

            //노드에 아이템 추가
            HPBlock block = hp_node.GetComponent<HPBlock>();
            block.SetType(hpType, false);
            this.hp = block;

            _ShowSpawnEffect(this.itemPosition, nPowerColor);
        }
    }

    public void ChangeToSpecial(ITEM_TYPE specialType, int nPowerColor)
    {
        // The old item is released before generating, and InstantiateItem also stores the new item
        // in this.item. The spawn effect is tinted by nPowerColor.
        if (item != null)
        {
            item.ReleaseItem();
        }

        item = GenerateItem(specialType);

        _ShowSpawnEffect(this.itemPosition, nPowerColor);
    }

    // this is for ability icon when spawned due to merge (match four)
    public void ChangeAbility(ITEM_TYPE abilityType)
    {
        if (item != null)
        {
            item.ReleaseItem();
        }
        
        item = GenerateItem(abilityType);
        // The ability index is the offset from ABILITY_BOMB: ABILITY_BOMB gives 0 and the next
        // enum value gives 1, so ability types are expected to follow it contiguously.
        item.SetAbility(abilityType, (int)abilityType - (int)ITEM_TYPE.ABILITY_BOMB );
    }

    public void ChangeNormalGemColor(int itemColor, int nPowerColor, bool showEffect =false)
    {
        // The colour is mapped to a normal gem type, and ChangeItem then decides between an
        // in-place change and a replacement. nPowerColor only tints the optional effect.
        var gemType = ItemDef.GetGem(itemColor);
        ChangeItem(gemType);

        if (showEffect)
        {
            _ShowSpawnEffect(this.itemPosition, nPowerColor);
        }
        
    }
    public void ChangeZappedGem()
    {
        // Only normal gems can become zapped; any other item is left untouched. The item must be
        // non-null.
        if (!item.IsNormalGem())
        {
            return;
        }

        ChangeItem(ItemDef.GetZapGem(item.type));
    }

    public void ChangeZappedGem(Vector3 vStartPos)
    {
        if (!item.IsNormalGem())
        {
            return;
        }

        // The type changes at once, but the visual change is deferred 0.3 s until the trail
        // reaches the gem. ChangeItem is then called with the stored zapped type.
        item.type = ItemDef.GetZapGem(item.type);

        //Zapped 이펙트
        var renderFxObj = GameObjectPool.Get(Resources.Load<GameObject>("Effects/General/fx_obstacle_zap_trail"));
        renderFxObj.transform.position = vStartPos;
        renderFxObj.transform.DOMove(item.transform.position, 0.3f).OnComplete(() => {
            ChangeItem(item.type);
        });
    }

    public void ChangeItem(ITEM_TYPE itemType)
    {
        // With no current item there is nothing to reconfigure or release, so the call only logs.
        if (item == null)
        {
            Debug.LogErrorFormat("Prev Item is NULL. Change to {0}", itemType);
            return;
        }

        // Ability types always go through ChangeAbility, which replaces whatever item is here.
        if ( ItemDef.IsAbility(itemType))
        { 
            //ability icon is set here (Merging 4 Gems)
            ChangeAbility(itemType);
        }
        else if (item.IsNormalGem() == false)
        {
            // When the current item is not a normal gem, obstacle types reuse the existing object.
            // Wildweed, mushroom and stump types are the exception: they fall through to full
            // replacement.
            if (ItemDef.IsObstacle(itemType)
                && itemType != ITEM_TYPE.OBSTACLE_WILDWEED
                && !ItemDef.IsObstacleMushroom(itemType)
                && !ItemDef.IsObstacleStump(itemType))
            {
                item.SetObstacle(itemType);
            }
            else if (item.obstacle != null
                && item.obstacle.type == ITEM_TYPE.OBSTACLE_BLIGHT_INSECT
                && ItemDef.IsZapped(itemType))
            {
                item.SetZapGem(itemType);
            }
            else if (item.IsZappedGem() && ItemDef.IsNormal(itemType))
            {
                item.SetGeneral(itemType);
            }
            else
            {
                // Any other combination releases the current object and generates a fresh one from
                // the matching prefab.
                item.ReleaseItem();
                item = GenerateItem(itemType);
            }
        }
        else
        {
            // A normal gem is reconfigured in place for every non-ability target type.
            if (ItemDef.IsObstacle(itemType))
            {
                item.SetObstacle(itemType);
            }
            else if (ItemDef.IsZapped(itemType))
            {
                item.SetZapGem(itemType);
            }
            else
            {
                item.SetGeneral(itemType);
            }
        }
    }

    //기타 ------------------------------------
    public void MoveObstacle(Obstacle fromObstacle)
    {
        // Ownership moves from the obstacle's old node to this node, or from its old item to this
        // node's item. This node must hold an item, because the tween targets item.transform.
        // After the 0.3 s move, the obstacle is parented under that item.
        if (fromObstacle.node != null)
        {
            fromObstacle.node.obstacle = null;
            fromObstacle.node = this;
            this.obstacle = fromObstacle;
        }
        else if (fromObstacle.item != null)
        {
            fromObstacle.item.obstacle = null;
            fromObstacle.item = item;
            item.obstacle = fromObstacle;
        }

        fromObstacle.transform.DOMove(item.transform.position, 0.3f).OnComplete(() =>
        {
            fromObstacle.transform.SetParent(item.transform);
        });
    }
    
    //직선상 매치블 아이템 찾기 (위아래, 좌우), 매치 함수
    public List<Item> FindMatches(FIND_DIRECTION direction = FIND_DIRECTION.NONE, int matches = 3)
    {
        List<Item> countedNodes = new List<Item>();
        Dictionary<int, Item> findCounteds = new Dictionary<int, Item>();

        // Returns null when there is no item or it can't match, but an empty list when it can
        // match and nothing was found.
        if (item == null || ItemDef.Matchable(item) == false)
        {
            return null;
        }

        // The row pass runs for NONE or ROW, and the column pass for NONE or COLUMN. Both add into
        // the same dictionary.
        if (direction != FIND_DIRECTION.COLUMN) //전체 or 좌우
        {
            findCounteds = FindMoreMatches(item.color, findCounteds, FIND_DIRECTION.ROW);
        }

        // A short row is discarded before the column pass so it can't count toward the column
        // total. Example: this cell and Left share a colour, giving 2 < 3, so the dictionary is
        // cleared.
        if (findCounteds.Count < matches)
        {
            findCounteds.Clear();
        }

        if (direction != FIND_DIRECTION.ROW) //전체 or 상하
        {
            findCounteds = FindMoreMatches(item.color, findCounteds, FIND_DIRECTION.COLUMN);
        }

        // The final threshold check applies to whatever the dictionary holds after the column
        // pass.
        if(findCounteds.Count < matches)
        {
            findCounteds.Clear();
        }

        foreach (var item in findCounteds)
        {
            countedNodes.Add(item.Value);
        }

        return countedNodes;
    }

    private Dictionary<int, Item> FindMoreMatches(
        int color,
        Dictionary<int, Item> countedNodes,
        FIND_DIRECTION direction)
    {
        // The walk stops at empty cells and at items already being destroyed.
        if (item == null || item.destroying)
        {
            return countedNodes;
        }

        // The ContainsValue check stops the walk from bouncing back and forth. When Left recurses
        // into its Right, which is this node, this item is already counted, so that branch
        // returns.
        if (item.color == color && !countedNodes.ContainsValue(item) && ItemDef.Matchable(item)
            && item.node != null)
        {
            // Keys are node orders, so each cell appears once even if reached twice.
            if (!countedNodes.ContainsKey(item.node.order))
            {
                countedNodes.Add(item.node.order, item);
            }

            // The walk extends both ways along one axis until the colour or matchability breaks.
            if (direction == FIND_DIRECTION.ROW)
            {
                if (Left != null)
                {
                    countedNodes = Left.FindMoreMatches(color, countedNodes, FIND_DIRECTION.ROW);
                }

                if (Right != null)
                {
                    countedNodes = Right.FindMoreMatches(color, countedNodes, FIND_DIRECTION.ROW);
                }
            }
            else if (direction == FIND_DIRECTION.COLUMN)
            {
                if (Top != null)
                {
                    countedNodes = Top.FindMoreMatches(color, countedNodes, FIND_DIRECTION.COLUMN);
                }

                if (Bottom != null)
                {
                    countedNodes = Bottom.FindMoreMatches(color, countedNodes, FIND_DIRECTION.COLUMN);
                }
            }
        }

        return countedNodes;
    }

    // 수집될 Obja와 관계된 System
    public int PredictMatches(Item newItem, FIND_DIRECTION direction = FIND_DIRECTION.NONE, int matches = 3)
    {
        List<Item> countedNodes = new List<Item>();
        Dictionary<int, Item> findCounteds = new Dictionary<int, Item>();

        // The starting cell tests the hypothetical newItem, and each neighbour tests its own item,
        // so this predicts the run length if newItem were placed here.
        if (newItem == null || ItemDef.Matchable(newItem) == false)
        {
            return 0;
        }

        if (direction != FIND_DIRECTION.COLUMN) //전체 or 좌우
        {
            findCounteds = PredictMoreMatches(newItem, newItem.color, findCounteds, FIND_DIRECTION.ROW);
        }

        if (findCounteds.Count < matches)
        {
            findCounteds.Clear();
        }

        if (direction != FIND_DIRECTION.ROW) //전체 or 상하
        {
            findCounteds = PredictMoreMatches(newItem, newItem.color, findCounteds, FIND_DIRECTION.COLUMN);
        }

        if (findCounteds.Count < matches)
        {
            findCounteds.Clear();
        }

        foreach (var item in findCounteds)
        {
            countedNodes.Add(item.Value);
        }
        
        // Returns the size of the run, or 0 when it is below the threshold.
        return countedNodes.Count;
    }

    private Dictionary<int, Item> PredictMoreMatches(Item newItem,
        int color,
        Dictionary<int, Item> countedNodes,
        FIND_DIRECTION direction)
    {
        if (newItem == null || newItem.destroying)
        {
            return countedNodes;
        }

        if (newItem.color == color && !countedNodes.ContainsValue(newItem) && ItemDef.Matchable(newItem)
            && item.node != null)
        {
            if (!countedNodes.ContainsKey(item.node.order))
            {
                countedNodes.Add(item.node.order, newItem);
            }

            if (direction == FIND_DIRECTION.ROW)
            {
                var node = Left;
                if (node != null)
                {
                    // Neighbours pass their own item, so only the first step uses the hypothetical
                    // item.
                    countedNodes = node.PredictMoreMatches(node.item, color, countedNodes, FIND_DIRECTION.ROW);
                }

                node = Right;
                if (node != null)
                {
                    countedNodes = node.PredictMoreMatches(node.item, color, countedNodes, FIND_DIRECTION.ROW);
                }
            }
            else if (direction == FIND_DIRECTION.COLUMN)
            {
                var node = Top;
                if (node != null)
                {
                    countedNodes = node.PredictMoreMatches(node.item, color, countedNodes, FIND_DIRECTION.COLUMN);
                }

                node = Bottom;
                if (node != null)
                {
                    countedNodes = node.PredictMoreMatches(node.item, color, countedNodes, FIND_DIRECTION.COLUMN);
                }
            }
        }

        return countedNodes;
    }

    public int OrderOnBoard()
    {
        // Row-major index. Example with MAX_COL 8: i = 2, j = 3 gives 2 * 8 + 3 = 19.
        return i * MAX_COL + j;
    }

    public bool IsPassThrough
    {
        get
        {
            // The tile must be assigned before this or the other tile-based properties are read.
            return (tile.type == TILE_TYPE.PASS_THROUGH);
        }
    }

    //아이템 이동(node 이동 함수 _HasSpace에서 사용됨, step6 for-loop문에 있었음)
    public bool CanGoThrough
    {
        get
        {
            // Every tile type except EMPTY_BLOCK can be passed through.
            return !(tile.type == TILE_TYPE.EMPTY_BLOCK);
        }
    }

    //아이템 저장
    public bool CanStoreItem
    {
        get
        {
            // Only dark and light tiles can hold items; passable tiles that are not storable just
            // let items through.
            return (tile.type == TILE_TYPE.DARK_TILE || tile.type == TILE_TYPE.LIGHT_TILE);
        }
    }

    public bool CanGenerateNewItem()
    {
        if (CanStoreItem)
        {
            // Scans upward from the row above to row 0 in the same column, skipping missing cells.
            // A blocking tile or an immovable item anywhere above prevents new items. In row 0 the
            // loop is empty, so a storable tile returns true.
            for (int row = i - 1; row >= 0; row--)
            {
                var node = board.GetNode(row, j);
                if (node != null)
                {
                    if (node.CanGoThrough == false)
                    {
                        return false;
                    }

                    if (node.item != null && ItemDef.Movable(node.item) == false)
                    {
                        return false;
                    }
                }

            }

            return true;
        }


        return false;
    }

    //node 이동(FindSource 함수 에서만 호출됨)
    public Node GetSourceNode(int depth, bool resetPath = false)
    {
        // The reset only clears state. This method itself never writes sourceNode or sourcePath.
        if (resetPath)
        {
            sourceNode = null;
            sourcePath.Clear();
        }

        Node source = null;

        Node checkTop = board.GetNode(i - 1, j);
        Node checkTopLeft = board.GetNode(i - 1, j - 1);
        Node checkTopRight = board.GetNode(i - 1, j + 1);

        // A spawn cell: an empty top cell with no diagonal cells above is its own source.
        if (IsTop && item == null && checkTopLeft == null && checkTopRight == null)
        {
            return this;
        }

        if (checkTop != null)
        {
            // If the cell above is empty and passable, the search continues from there with depth
            // + 1.
            if (checkTop.item == null && (checkTop.CanGoThrough))
            {
                if (checkTop.GetSourceNode(depth + 1) != null)
                {
                    source = checkTop.GetSourceNode(depth + 1);
                }
            }
            else
            {
                // A movable item directly above is the source.
                if (checkTop.item != null && ItemDef.Movable(checkTop.item))
                {
                    source = checkTop;
                }
                else
                {
                    // If the cell above is blocked, diagonal items are used only when this tile is
                    // not pass-through. The preference alternates with depth: depth 1 tries
                    // TopLeft first and depth 2 tries TopRight first, so diagonal falls spread
                    // both ways.
                    if (IsPassThrough == false)
                    {
                        if (depth % 2 == 1)
                        {
                            if (checkTopLeft != null && checkTopLeft.item != null && ItemDef.Movable(checkTopLeft.item))
                            {
                                source = checkTopLeft;
                            }
                            else if (checkTopRight != null && checkTopRight.item != null && ItemDef.Movable(checkTopRight.item))
                            {
                                source = checkTopRight;
                            }
                        }
                        else
                        {
                            if (checkTopRight != null && checkTopRight.item != null && ItemDef.Movable(checkTopRight.item))
                            {
                                source = checkTopRight;
                            }
                            else if (checkTopLeft != null && checkTopLeft.item != null && ItemDef.Movable(checkTopLeft.item))
                            {
                                source = checkTopLeft;
                            }
                        }
                    }
                }
            }
        }

        if (source != null)
        {
            return source;
        }

        //아이템 자리가 비어있고 이동가능한 노드인 경우
        if (IsPassThrough == false && checkTopLeft != null)
        {
            if (checkTopLeft.item == null && (checkTopLeft.CanStoreItem))
            {
                if (checkTopLeft.GetSourceNode(depth + 1) != null)
                {
                    source = checkTopLeft.GetSourceNode(depth + 1);
                }
            }
            else
            {
                if (checkTopLeft.item != null && ItemDef.Movable(checkTopLeft.item))
                {
                    source = checkTopLeft;
                }
            }
        }

        if (source != null)
        {
            return source;
        }

        //대각선에서 아이템 찾기
        if (IsPassThrough == false && checkTopRight != null)
        {
            if (checkTopRight.item == null && (checkTopRight.CanStoreItem))
            {
                if (checkTopRight.GetSourceNode(depth + 1) != null)
                {
                    source = checkTopRight.GetSourceNode(depth + 1);
                }
            }
            else
            {
                if (checkTopRight.item != null && ItemDef.Movable(checkTopRight.item))
                {
                    source = checkTopRight;
                }
            }
        }

        // Null when no movable item can reach this cell.
        return source;
    }

    public List<Node> GetMovePath(int depth)
    {
        List<Node> movePath = new List<Node>();
        // Follows the same decisions as GetSourceNode but records the cells, starting with this
        // one and ending at the source. With nothing found it returns just [this]. Example: an
        // empty cell above and a movable item two rows up give [this, above, twoUp].
        movePath.Add(this);

        Node checkTop = board.GetNode(i - 1, j);
        Node checkTopLeft = board.GetNode(i - 1, j - 1);
        Node checkTopRight = board.GetNode(i - 1, j + 1);

        if (checkTop != null)
        {
            if (checkTop.item == null && checkTop.CanGoThrough)
            {
                // The search descends into an empty cell only after GetSourceNode confirms a
                // source exists from there, so dead ends are never added to the path.
                if (checkTop.GetSourceNode(1) != null)
                {
                    movePath.AddRange(checkTop.GetMovePath(depth + 1));
                    return movePath;
                }
            }
            else
            {
                if (checkTop.item != null && ItemDef.Movable(checkTop.item))
                {
                    movePath.Add(checkTop);
                    return movePath;
                }
                else
                {
                    if (IsPassThrough == false)
                    {
                        // Uses the same depth-parity preference as GetSourceNode: odd depths take
                        // TopLeft first, even depths TopRight first.
                        if (depth % 2 == 1)
                        {
                            if (checkTopLeft != null && checkTopLeft.item != null && ItemDef.Movable(checkTopLeft.item)) //4방향
                            {
                                movePath.Add(checkTopLeft);
                                return movePath;
                            }
                            else if (checkTopRight != null && checkTopRight.item != null && ItemDef.Movable(checkTopRight.item))
                            {
                                movePath.Add(checkTopRight);
                                return movePath;
                            }
                        }
                        else
                        {
                            //8방향
                            if (checkTopRight != null && checkTopRight.item != null && ItemDef.Movable(checkTopRight.item))
                            {
                                movePath.Add(checkTopRight);
                                return movePath;
                            }
                            else if (checkTopLeft != null && checkTopLeft.item != null && ItemDef.Movable(checkTopLeft.item))
                            {
                                movePath.Add(checkTopLeft);
                                return movePath;
                            }
                        }
                    }
                }
            }
        }

        //아이템 자리가 비어있고 이동가능한 노드인 경우
        if (IsPassThrough == false && checkTopLeft != null)
        {
            if (checkTopLeft.item == null && checkTopLeft.CanStoreItem)
            {
                if (checkTopLeft.GetSourceNode(1) != null)
                {
                    movePath.AddRange(checkTopLeft.GetMovePath(depth + 1));
                    return movePath;
                }
            }
            else //대각선 위치 찾기
            {
                if (checkTopLeft.item != null && ItemDef.Movable(checkTopLeft.item))
                {
                    movePath.Add(checkTopLeft);
                    return movePath;
                }
            }
        }

        //대각선에서 아이템 찾기
        if (IsPassThrough == false && checkTopRight != null)
        {
            if (checkTopRight.item == null && (checkTopRight.CanStoreItem))
            {
                if (checkTopRight.GetSourceNode(1) != null)
                {
                    movePath.AddRange(checkTopRight.GetMovePath(depth + 1));
                    return movePath;
                }
            }
            else
            {
                if (checkTopRight.item != null && ItemDef.Movable(checkTopRight.item))
                {
                    movePath.Add(checkTopRight);
                    return movePath;
                }
            }
        }

        return movePath;
    }

    //이펙트 보여주기------------------
    private void _ShowSpawnEffect(Vector3 vPos, int nItemColor)
    {
        // 각각 gem 색상에 맞게
        Color particleColor = Configure.ItemToTimerColor(nItemColor);
        // Takes a spawn effect from the pool and tints every child particle system with
        // Configure.ItemToTimerColor of the given colour.
        var effectObj = GameObjectPool.Get(Resources.Load <GameObject>("Effects/General/fx_ability_spawn"));

        // 각각 gem 색상에 맞게
        ParticleSystem[] psList = effectObj.GetComponentsInChildren<ParticleSystem>();
        foreach(ParticleSystem curPs in psList)
        {
            var main = curPs.main;
            main.startColor = particleColor;
        }

        if (effectObj != null)
        {
            effectObj.transform.position = vPos;
        }
    }

    // Obstacle From ATK
    public void HpExplode(bool forceRemoveHP)
    {
        // Checks run in order: an enabled guard, then a missing or inactive HP block, then a
        // protected item each stop the hit before anything plays.
        if (HasObstacleGuard)
        {
            return;
        }

        if (hp == null || hp.gameObject.activeInHierarchy == false)
        {
            return;
        }

        //PowerGameObject일 경우 제외시킨다.
        if (item != null && ItemDef.IsHPBreakable(item.type) == false && forceRemoveHP == false)
        {
            return;
        }

        // Sound, event and stage notification run on every accepted hit, including the one that
        // breaks the block.
        Singleton<AudioManager>.Instance.HpBreakAudio();
        UnityEventManager.TriggerEvent("HPBlockExplode");
        SceneSingleton<PlayStage>.Instance.OnHPBlockExplode(order);

        // Each hit lowers the block one level: HP_3 to HP_2, HP_2 to HP_1, and HP_1 removes it.
        // Explode receives the level being stepped down to.
        if (hp.type == HP_TYPE.HP_3)
        {
            hp.Explode(item, HP_TYPE.HP_2);
            hp.type = HP_TYPE.HP_2;
        }
        else if (hp.type == HP_TYPE.HP_2)
        {
            hp.Explode(item, HP_TYPE.HP_1);
            hp.type = HP_TYPE.HP_1;
        }
        else if (hp.type == HP_TYPE.HP_1)
        {
            //effect
            GameObject effect;
            // With a blob monster present, the goo effect plays and the broken block also counts
            // toward the objective.
            if (PlayManager.HasBlobMonster)
            {
                effect = GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/fx_goo_break"));
            }
            else
            {
                effect = GameObjectPool.Get(Resources.Load<GameObject>("Effects/Explosion/fx_wall"));
            }

            if (effect != null)
            {
                effect.transform.position = itemPosition;
            }

            if (PlayManager.HasBlobMonster)
            {
                SceneSingleton<PlayStage>.Instance.CollectObjective(hp);
            }
           
            // The block is destroyed rather than pooled and removed from ATKNodes. Clearing hp
            // makes later hits return early.
            Destroy(hp.gameObject);
            SceneSingleton<PlayStage>.Instance.ATKNodes.Remove(this);
            hp = null;
        }
    }

    // Finished ATK Match , obstacle destroy ATK ( not Obstacle of Wisp, spread his Dust)
    public void DestroyATK()
    {
        // Removal happens only when the cell has both an HP block and an item; a block on an empty
        // cell stays.
        if (hp != null && item != null)
        {
            Destroy(hp.gameObject);
            SceneSingleton<PlayStage>.Instance.ATKNodes.Remove(this);
            hp = null;
        }
    }

    // Jackpot 5matching give more coin
    public void HpHurryUp()
    {
        if (hp != null)
        {
            hp.SetHurry();
        }
    }

    public void ObstacleExplode() //폭발 방식이 달라서 이 함수는 사용안함 item.ObstacleDestroy() 에서 대신 도는데.
    {
        // Releases only the node-level obstacle; an obstacle attached to the item is not touched.
        if (obstacle != null)
        {
            obstacle.Release();
            obstacle = null;
        }
    }
}
