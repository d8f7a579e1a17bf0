/*
 * Represents one cell of the opponent board: it owns the cell's AItem, tile, obstacle and HP
 * block, and records its row i, its column j and its eight neighbours, which must be wired through
 * SetNeighbor before any neighbour-based query. Items are created by InstantiateItem, which takes
 * a pooled prefab, parents it under the node and stores it in item. ChangeItem either reconfigures
 * the current item in place or replaces it. Match detection recurses along Left/Right or
 * Top/Bottom and collects items in a dictionary keyed by node order, while refilling walks upward
 * through board.GetNode with GetSourceNode and GetMovePath to find where a falling item comes from
 * and which cells it crosses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class ANode : MonoBehaviour
{
	[Header("Variables")]
	public OpponentStage board;
	/// <summary>
	/// World position of the item most recently placed here by InstantiateItem; spawn effects and
	/// the flying obstacle are positioned relative to it.
	/// </summary>
	public Vector3 itemPosition;
	public AItem item;
	public Tile tile;
	public Obstacle obstacle;
	public HPBlock hp;
	[Header("Index")]
	public int i;
	public int j;
	/// <summary>
	/// Serves as the dictionary key in match searches, so two nodes sharing an order would count as
	/// a single match entry.
	/// </summary>
	public int order;
	public bool IsTop = false;
	public bool IsBottom = false;
	/// <summary>
	/// Only cleared, by GetSourceNode when resetPath is set; GetSourceNode returns its result
	/// through a local variable of the same name.
	/// </summary>
	public ANode sourceNode = null;
	/// <summary>
	/// Chain of nodes built up through AddSourcePath and read back in reverse by GetSourcePath.
	/// </summary>
	public List<ANode> sourcePath = new List<ANode>();

	/// <summary>
	/// Filled by SetNeighbor with the existing neighbours and then this node, so it holds between
	/// one and nine entries after a single call.
	/// </summary>
	private List<ANode> _arounds = new List<ANode>();
	/// <summary>
	/// Returns the item positions along sourcePath, from the last node added to the first.
	/// </summary>
	public List<Vector3> GetSourcePath()
	{
		List<Vector3> sources = new List<Vector3>();
		// Reverse works on sourcePath itself, so the stored order stays flipped after this call
		// and a second call returns the original order.
		sourcePath.Reverse();
		foreach(ANode node in sourcePath)
		{
			sources.Add(node.itemPosition);
		}

		return sources;
	}
	/// <summary>
	/// Appends a path segment and drops the joint node when the stored path ends where the new one
	/// starts: [A, B] plus [B, C] gives [A, B, C] rather than [A, B, B, C].
	/// </summary>
	public void AddSourcePath(List<ANode> newSourcePath)
	{
		if(newSourcePath.Count > 0 && sourcePath.Count > 0 && sourcePath[sourcePath.Count-1] == newSourcePath[0])
		{
			sourcePath.RemoveAt(sourcePath.Count - 1);
		}

		sourcePath.AddRange(newSourcePath);
	}
	public ANode Top
	{
		get;
		private set;
	}
	public ANode Bottom
	{
		get;
		private set;
	}
	public ANode Left
	{
		get;
		private set;
	}
	public ANode Right
	{
		get;
		private set;
	}
	public ANode TopLeft
	{
		get;
		private set;
	}
	public ANode TopRight
	{
		get;
		private set;
	}
	public ANode BottomLeft
	{
		get;
		private set;
	}
	public ANode BottomRight
	{
		get;
		private set;
	}
	/// <summary>
	/// Stores all eight neighbours, any of which may be null at the board edges, and appends the
	/// non-null ones to _arounds in the order top, bottom, left, right, then the four diagonals.
	/// </summary>
	public void SetNeighbor(ANode t, ANode b, ANode l, ANode r, ANode tl, ANode tr, ANode bl, ANode br)
	{
		Top = t;
		Bottom = b;
		Left = l;
		Right = r;
		TopLeft = tl;
		TopRight = tr;
		BottomLeft = bl;
		BottomRight = br;

		if(t != null)
			_arounds.Add(t);
		if(b != null)
			_arounds.Add(b);
		if(l != null)
			_arounds.Add(l);
		if(r != null)
			_arounds.Add(r);
		
		if(tl != null)
			_arounds.Add(tl);
		if(tr != null)
			_arounds.Add(tr);
		if(bl != null)
			_arounds.Add(bl);
		if(br != null)
			_arounds.Add(br);

		// This node goes last, so NodeAround9 and ItemAround9 cover the 3x3 block centred here.
		// _arounds is never cleared, so each further call adds more entries.
		_arounds.Add(this);
	}
	/// <summary>
	/// Items of the orthogonal neighbours that exist; a neighbour with no item still contributes a
	/// null entry.
	/// </summary>
	public List<AItem> ItemAround4
	{
		get
		{
			List<AItem> items = new List<AItem>();
			if(Top != null)
				items.Add(Top.item);
			
			if(Bottom != null)
				items.Add(Bottom.item);
			
			if(Left != null)
				items.Add(Left.item);
			
			if(Right != null)
				items.Add(Right.item);

			return items;
		}
	}
	/// <summary>
	/// Same as ItemAround4, but taken over _arounds, so it includes the diagonals and this node's
	/// own item, with null entries kept.
	/// </summary>
	public List<AItem> ItemAround9
	{
		get
		{
			List<AItem> items = new List<AItem>();
			for(int i = 0;i < _arounds.Count;i++)
			{
				items.Add(_arounds[i].item);
			}

			return items;
		}
	}
	/// <summary>
	/// Returns the internal list itself, so a caller that modifies it changes this node's
	/// neighbourhood.
	/// </summary>
	public List<ANode> NodeAround9
	{
		get
		{
			return _arounds;
		}
	}
	/// <summary>
	/// True only when an obstacle is present and its guard is enabled; HpExplode returns early in
	/// that case.
	/// </summary>
	public bool HasObstacleGuard
	{
		get
		{
			if(obstacle != null && obstacle.guard.enabled)
				return true;

			return false;
		}
	}
	/// <summary>
	/// Resolves GEM_RANDOM to a concrete type first, then registers rainbow and ability items with
	/// the OpponentStage singleton. The item field is already set inside InstantiateItem, so
	/// callers that also assign the result end up with the same reference.
	/// </summary>
	public AItem GenerateItem(ITEM_TYPE itemType)
	{
		if(itemType == ITEM_TYPE.GEM_RANDOM)
			itemType = SceneSingleton<AIPowerUpController>.Instance.GetRandomItem();

		AItem newItem = InstantiateItem(itemType);
		if(ItemDef.IsRainbow(itemType))
		{
			SceneSingleton<OpponentStage>.Instance.AddRainBow(newItem);
		}else if(ItemDef.IsAbility(itemType))
		{
			SceneSingleton<OpponentStage>.Instance.AddAbility(newItem);
		}
		return newItem;

	}
	/// <summary>
	/// Picks a prefab by category, checking in order rainbow, ability, bomb, column and row; every
	/// other type, obstacles and zapped gems included, uses the plain gem prefab.
	/// </summary>
	private AItem InstantiateItem(ITEM_TYPE type)
	{
		GameObject go = null;
		if(ItemDef.IsRainbow(type))
		{
			go = Resources.Load<GameObject>(Configure.RainbowAI());
		}else if(ItemDef.IsAbility(type))
		{
			go = Resources.Load<GameObject>(Configure.AbilityAI());
		}else if(ItemDef.IsBombPower(type))
		{
			go = Resources.Load<GameObject>(Configure.PowerGemBombAI());
		}else if(ItemDef.IsColPower(type))
		{
			go = Resources.Load<GameObject>(Configure.PowerGemColAI());

		}else if(ItemDef.IsRowPower(type))
		{
			go = Resources.Load<GameObject>(Configure.PowerGemRowAI());
		}else
		{
			go = Resources.Load<GameObject>(Configure.GemAI());
		}

		// When the pool returns nothing, null is returned and no item is set on this node.
		GameObject instance = UnityPooler.GameObjectPool.Get(go);
		if(instance != null)
		{
			// ITEM_NO is a shared counter, so each created item gets a distinct number, which is
			// also used in its object name.
			int itemNo = AItem.ITEM_NO++;
			instance.transform.SetParent(gameObject.transform);
			instance.name = string.Format("AItem {0}", itemNo);
			instance.transform.localPosition = board.NodeLocalPosition(i, j);
			// itemPosition follows the newly placed item, so later effects on this node appear
			// where this item sits.
			itemPosition = instance.transform.position;
			item = instance.GetComponent<AItem>();
			item.itemNo = itemNo;
			item.node = this;
            item.board = board;
			if(ItemDef.IsObstacle(type))
			{
				item.SetObstacle(type);
			}else if(ItemDef.IsZapped(type))
			{
				item.SetZapGem(type);
            }
            else if(ItemDef.IsAbility(type))
            {
                // Ability items skip type setup here; ChangeAbility applies SetAbility after
                // GenerateItem returns.
                return item;
            }
			else
			{
				item.SetGeneral(type);
			}
			return item;
		}

		return null;
	}
	/// <summary>
	/// Changes the item first, then plays the flying-obstacle visual; the coroutine only shows an
	/// effect and never touches the item.
	/// </summary>
	public void ChangeToObstacle(ITEM_TYPE obsType, int nPowerColor)
	{
		ChangeItem(obsType);
		StartCoroutine(RunChangeToObstacle(obsType, nPowerColor));

	}
	private IEnumerator RunChangeToObstacle(ITEM_TYPE obsType, int nPowerColor)
	{
		GameObject goObstacle = SproutObjectPool.Get("Prefabs/FlyingItems/AI/ai_flying_obstacle");
		if(goObstacle != null)
		{
			// The visual starts two units in front of the item at triple scale, slides back to z 0
			// and shrinks to normal size over 0.2 seconds, and is returned to the pool after 0.5
			// seconds.
			goObstacle.transform.position = itemPosition - Vector3.forward*2f;
			goObstacle.transform.localScale = Vector3.one * 3f;
			FlyingObstacle flying = goObstacle.GetComponent<FlyingObstacle>();
			if(flying != null)
			{
				flying.SetType(obsType);
			}

			_ShowSpawnEffect(itemPosition, nPowerColor);
			LeanTween.moveZ(goObstacle, 0f, 0.2f);
			goObstacle.transform.DOScale(1f, 0.2f);
			yield return new WaitForSeconds(0.5f);
			SproutObjectPool.Release(goObstacle);
		}
	}
	/// <summary>
	/// Creates a new, unpooled HP block at the item position and keeps it in hp; nPowerColor only
	/// tints the spawn effect.
	/// </summary>
	public void AddHP(int nPowerColor, HP_TYPE hpType)
	{
		var hpBlock = Instantiate(Resources.Load<GameObject>(HPData.GetAIPrefab()));
		if(hpBlock)
		{
			hpBlock.transform.SetParent(transform);
			hpBlock.name = "HP";
			hpBlock.transform.position = itemPosition;
			
			HPBlock hp = hpBlock.GetComponent<HPBlock>();
			hp.SetType(hpType, true);
			this.hp = hp;
			_ShowSpawnEffect(itemPosition, nPowerColor);
		}
	}
	/// <summary>
	/// Always discards the current item and builds a fresh one, whereas ChangeItem may reuse the
	/// existing object.
	/// </summary>
	public void ChangeToSpecial(ITEM_TYPE specialType, int nPowerColor)
	{	
		if(item != null)
			item.ReleaseItem();
		
		item = GenerateItem(specialType);
		_ShowSpawnEffect(itemPosition, nPowerColor);
	}
	/// <summary>
	/// Replaces the item with a newly generated ability item, then configures it with the type and
	/// an index derived from the enum value.
	/// </summary>
	public void ChangeAbility(ITEM_TYPE abilityType)
	{	
		if(item != null)
			item.ReleaseItem();
		
		item = GenerateItem(abilityType);
		item.SetAbility(abilityType, ((int)abilityType - 39));
		
	}

	/// <summary>
	/// Maps a color number to its normal gem type and applies it through ChangeItem, so a normal
	/// gem is recoloured in place.
	/// </summary>
	public void ChangeNormalGemColor(int itemColor, int nPowerColor,bool showEffect = false)
	{	
		ITEM_TYPE type = ItemDef.GetGem(itemColor);
		ChangeItem(type);
		if(showEffect)
			_ShowSpawnEffect(itemPosition, nPowerColor);
	}
	/// <summary>
	/// Only a normal gem is converted, to the zapped form of its own type; any other item is left
	/// unchanged. item must not be null here.
	/// </summary>
	public void ChangeZappedGem()
	{
		if(!item.IsNormalGem())
			return;

		ChangeItem(ItemDef.GetZapGem(item.type));

	}
	/// <summary>
	/// Switches this node to a new type, reusing the current AItem object where its setup methods
	/// allow it and otherwise releasing it and generating a new one.
	/// </summary>
	public void ChangeItem(ITEM_TYPE itemType)
	{
        // With no current item there is nothing to change, so the call only logs an error.
        if (item == null)
        {
            Debug.LogErrorFormat("Prev Item is NULL. Change to {0}", itemType);
            return;
        }
		// Ability targets always go through ChangeAbility, which replaces the item.
		if(ItemDef.IsAbility(itemType))
		{
			ChangeAbility(itemType);
			
		}else if(!item.IsNormalGem())
		{
			// A non-normal item is turned into an obstacle in place, except for wildweed, mushroom
			// and stump obstacles, which fall through to full replacement.
			if(ItemDef.IsObstacle(itemType) && 
				itemType != ITEM_TYPE.OBSTACLE_WILDWEED &&
				!ItemDef.IsObstacleMushroom(itemType) &&
				!ItemDef.IsObstacleStump(itemType))
			{	
				item.SetObstacle(itemType);
			}else if(item.obstacle != null && item.obstacle.type == ITEM_TYPE.OBSTACLE_BLIGHT_INSECT && ItemDef.IsZapped(itemType))
			{
				// A blight-insect item can become a zapped gem in place, and a zapped gem can
				// return to a normal gem in place; every other combination replaces the item.
				item.SetZapGem(itemType);
			}else if(item.IsZappedGem() && ItemDef.IsNormal(itemType))
			{
				item.SetGeneral(itemType);
			}else
			{	
				item.ReleaseItem();
				item = GenerateItem(itemType);
			}
			
		}else
		{
			if(ItemDef.IsObstacle(itemType))
			{	
				// A normal gem is reconfigured in place whatever the target type.
				item.SetObstacle(itemType);
			}else if(ItemDef.IsZapped(itemType))
			{
				item.SetZapGem(itemType);
			}else 
			{
				item.SetGeneral(itemType);
			}
		}
	}
	/// <summary>
	/// Moves ownership of an obstacle here: one held by a node now belongs to this node, one held
	/// by an item now belongs to this node's item, and the previous holder's reference is cleared.
	/// In both cases the obstacle tweens to the item's position and is reparented under the item
	/// when the tween completes, so item must not be null.
	/// </summary>
	public void MoveObstacle(Obstacle fromObstacle)
	{
		// move obstacle
		if(fromObstacle.aiNode != null)
		{
			// old Node
			fromObstacle.aiNode.obstacle = null;

			// new Node
			fromObstacle.aiNode = this;
			this.obstacle = fromObstacle;
		}
		else if(fromObstacle.aiItem != null)
		{
			// old AItem
			fromObstacle.aiItem.obstacle = null;

			// new AItem
			fromObstacle.aiItem = item;
			item.obstacle = fromObstacle;
		}
		
		// move animation
		fromObstacle.transform.DOMove(item.transform.position, 0.3f).OnComplete(()=>
		{
			fromObstacle.transform.SetParent(item.transform);
		});
	}

	/// <summary>
	/// Returns the same-colored items lined up with this node, or null when the node holds no
	/// matchable item. The row is searched first and discarded if it has fewer than matches
	/// entries; the column search then adds to whatever remains.
	/// </summary>
	public List<AItem>  FindMatches(FIND_DIRECTION direction = FIND_DIRECTION.NONE, int matches = 3 )
	{
		List<AItem> matchedItems = new List<AItem>();
		Dictionary<int, AItem> countedNodes = new Dictionary<int, AItem>();
		if(item == null || !ItemDef.Matchable(item))
			return null;

        if (direction != FIND_DIRECTION.COLUMN)
        {
            countedNodes = FindMoreMatches(item.color, countedNodes, FIND_DIRECTION.ROW);
        }
		
		if(countedNodes.Count < matches)
		{
			countedNodes.Clear();
		}

        // Example with matches = 3: a row of three same-colored items leaves three entries, and
        // the column search then stops at once because this node's item is already a value in the
        // dictionary, so only those three are returned.
        if (direction != FIND_DIRECTION.ROW)
        {
            countedNodes = FindMoreMatches(item.color, countedNodes, FIND_DIRECTION.COLUMN);
        }

		if(countedNodes.Count < matches)
		{
			countedNodes.Clear();
		}

		foreach(var node in countedNodes)
		{
			matchedItems.Add(node.Value);
		}

		return matchedItems;
	}
	/// <summary>
	/// Depth-first walk along one axis: adds this item if it has the target color, is matchable, is
	/// not being destroyed and is not yet collected, then recurses into both neighbours on that
	/// axis. The ContainsValue check stops the walk from bouncing back to visited nodes. Example:
	/// with the same color in columns 2, 3 and 4, starting at 3, the walk visits 3, then 2, then 1
	/// (different color, so it stops), then 4 and 5.
	/// </summary>
	private Dictionary<int ,AItem> FindMoreMatches(int color, Dictionary<int, AItem> countedNodes, FIND_DIRECTION direction)
	{
		if(item == null || item.destroying)
			return countedNodes;

		if( item.color == color && 
			!countedNodes.ContainsValue(item) && 
			ItemDef.Matchable(item) &&
            item.node != null)
		{
			if(!countedNodes.ContainsKey(item.node.order))
				countedNodes.Add(item.node.order, item);
			
			if(direction == FIND_DIRECTION.ROW)
			{
				if(Left != null)
					countedNodes = Left.FindMoreMatches(color, countedNodes, FIND_DIRECTION.ROW);

				if(Right != null)
					countedNodes = Right.FindMoreMatches(color, countedNodes, FIND_DIRECTION.ROW);

			}else if(direction == FIND_DIRECTION.COLUMN)
			{
				if(Top != null)
					countedNodes = Top.FindMoreMatches(color, countedNodes, FIND_DIRECTION.COLUMN);

				if(Bottom != null)
					countedNodes = Bottom.FindMoreMatches(color, countedNodes, FIND_DIRECTION.COLUMN);
			}
		}
		
		return countedNodes;
	}
	/// <summary>
	/// Counts the match newItem would make if it stood in this cell, using the same row-then-column
	/// rule as FindMatches; returns 0 for a null or unmatchable item.
	/// </summary>
	public int PredictMatches(AItem newItem, FIND_DIRECTION direction = FIND_DIRECTION.NONE, int matches = 3 )
	{
		List<AItem> matchedItems = new List<AItem>();
		Dictionary<int, AItem> countedNodes = new Dictionary<int, AItem>();
		if(newItem == null || !ItemDef.Matchable(newItem))
			return 0;

        if (direction != FIND_DIRECTION.COLUMN)
        {
            countedNodes = PredictMoreMatches(newItem, newItem.color, countedNodes, FIND_DIRECTION.ROW);
        }
		
		if(countedNodes.Count < matches)
		{
			countedNodes.Clear();
		}

        if (direction != FIND_DIRECTION.ROW)
        {
            countedNodes = PredictMoreMatches(newItem, newItem.color, countedNodes, FIND_DIRECTION.COLUMN);
        }

		if(countedNodes.Count < matches)
		{
			countedNodes.Clear();
		}

		foreach(var node in countedNodes)
		{
			matchedItems.Add(node.Value);
		}

		return matchedItems.Count;
	}
	/// <summary>
	/// Like FindMoreMatches, but stores the supplied item as this node's value and checks
	/// neighbours with their own current items. The key comes from this node's present item, so a
	/// cell with no item adds nothing and ends the walk there.
	/// </summary>
	private Dictionary<int ,AItem> PredictMoreMatches(AItem newItem, int color, Dictionary<int, AItem> countedNodes, FIND_DIRECTION direction)
	{
		if(newItem == null || newItem.destroying)
			return countedNodes;

		if( newItem.color == color && 
			!countedNodes.ContainsValue(newItem) && 
			ItemDef.Matchable(newItem) &&
            item != null)
		{
			if(!countedNodes.ContainsKey(item.node.order))
				countedNodes.Add(item.node.order, newItem);


			if(direction == FIND_DIRECTION.ROW)
			{
				ANode node = Left;
				if(node != null)
					countedNodes = node.PredictMoreMatches(node.item, color, countedNodes, FIND_DIRECTION.ROW);

				node = Right;
				if(node != null)
					countedNodes = node.PredictMoreMatches(node.item, color, countedNodes, FIND_DIRECTION.ROW);

			}else if(direction == FIND_DIRECTION.COLUMN)
			{
				ANode node = Top;
				if(node != null)
					countedNodes = node.PredictMoreMatches(node.item, color, countedNodes,FIND_DIRECTION.COLUMN);

				node = Bottom;
				if(node != null)
					countedNodes = node.PredictMoreMatches(node.item, color, countedNodes, FIND_DIRECTION.COLUMN);
			}
		}
		
		return countedNodes;
	}
	/// <summary>
	/// Row-major index: for i = 2 and j = 3 it is 2 * Node.MAX_COL + 3.
	/// </summary>
	public int OrderOnBoard() { return i * Node.MAX_COL + j; }
	public bool IsPassThrough { get { return tile.type == TILE_TYPE.PASS_THROUGH ? true : false; }}
	/// <summary>
	/// Any tile other than NONE lets items pass through, but only dark and light tiles can hold an
	/// item.
	/// </summary>
	public bool CanGoThrough
	{
		get
		{
			return tile.type == TILE_TYPE.NONE ? false : true;
		}
	}
	public bool CanStoreItem { get { return (tile.type == TILE_TYPE.DARK_TILE || tile.type == TILE_TYPE.LIGHT_TILE) ? true : false; }}
	/// <summary>
	/// True only when this cell can hold an item and every existing node above it in the same
	/// column is passable and holds no immovable item. On row 0 the loop never runs, so a storable
	/// cell there returns true.
	/// </summary>
	public bool CanGenerateNewItem()
	{
		if (CanStoreItem)
		{
			for (int i = this.i - 1; i >= 0; i--)
			{
				ANode top = this.board.GetNode(i, this.j);
				if (top != null)
				{
					if (top.CanGoThrough == false || (top.item != null && !ItemDef.Movable(top.item)))
					{
						return false;
					}
				}
			}

			return true;
		}
		return false;
	}

	/*
	* Find source node call with Node's IsTop
	*/
	public ANode GetSourceNode(int depth, bool resetPath = false)
	{
		// Searches upward for the node that supplies this cell's next item, trying straight up
		// first and the diagonals after. resetPath clears the stored path and the sourceNode
		// field.
		if(resetPath)
		{
			this.sourceNode = null;
			sourcePath.Clear();
		}
		ANode sourceNode = null;
		ANode top = board.GetNode(i - 1, j);
		ANode topLeft = board.GetNode(i - 1, j - 1);
		ANode topRight = board.GetNode(i - 1, j + 1);
		// An empty top-row cell with no upper diagonals is its own source, which ends the
		// recursion at the spawn row.
		if(IsTop == true && item == null && topLeft == null && topRight == null)
			return this;
		
		// can fall
		if(top != null)
		{
			// An empty passable cell above continues the search upward with depth + 1; the
			// recursive call runs a second time to take its result.
			if(top.item == null && top.CanGoThrough)
			{
				if(top.GetSourceNode(depth+1, false) != null)
					sourceNode = top.GetSourceNode(depth + 1);
			}else if(top.item != null && ItemDef.Movable(top.item))
			{
				sourceNode = top;
			}else if(!IsPassThrough)
			{
				// When the cell above is blocked, diagonal preference alternates with depth: odd
				// depths try top-left first and even depths top-right first, so depth 1 leans left
				// and depth 2 leans right.
				if(depth%2 == 1)
				{
					if(topLeft != null && topLeft.item != null && ItemDef.Movable(topLeft.item))
					{
						sourceNode = topLeft;
					}else if(topRight != null && topRight.item != null && ItemDef.Movable(topRight.item))
					{
						sourceNode = topRight;
					}
				}else
				{
					if(topRight != null && topRight.item != null && ItemDef.Movable(topRight.item))
					{
						sourceNode = topRight;
					}else if(topLeft != null && topLeft.item != null && ItemDef.Movable(topLeft.item))
					{
						sourceNode = topLeft;
					}
				}
			}
			
		}

		if(sourceNode != null)
		{
			return sourceNode;

		}else
		{
			// Fallbacks when straight up yields nothing: top-left, then top-right. Each either
			// continues upward from an empty storable cell or supplies its own movable item.
			// Pass-through cells never take from diagonals.
			if(!IsPassThrough && topLeft != null)
			{
				if(topLeft.item == null && topLeft.CanStoreItem)
				{
					if(topLeft.GetSourceNode(depth+1, false) != null)
						sourceNode = topLeft.GetSourceNode(depth + 1);
				}else if(topLeft.item != null && ItemDef.Movable(topLeft.item))
				{
					sourceNode = topLeft;
				}
			}
		}

		if(sourceNode != null)
		{
			return sourceNode;

		}else
		{
			if(!IsPassThrough && topRight != null)
			{
				if(topRight.item == null && topRight.CanStoreItem)
				{
					if(topRight.GetSourceNode(depth+1, false) != null)
						sourceNode = topRight.GetSourceNode(depth + 1);
				}else if(topRight.item != null && ItemDef.Movable(topRight.item))
				{
					sourceNode = topRight;
				}
			}
		}
		return sourceNode;
	}
	/// <summary>
	/// Builds the list of nodes an item crosses to reach this cell, starting with this node and
	/// following the same priorities as GetSourceNode. Example: with this node at (5, 2), (4, 2)
	/// empty and passable, and (3, 2) holding a movable gem, the result is [(5, 2), (4, 2), (3,
	/// 2)]. With no source the list holds only this node.
	/// </summary>
	public List<ANode> GetMovePath(int depth)
	{
		List<ANode> movePath;
		
		// prev node
		List<ANode> myNodes = new List<ANode>();
		myNodes.Add(this);
		movePath = myNodes;
		
		// can fall
		ANode top = board.GetNode(i - 1, j);
		ANode topLeft = board.GetNode(i - 1, j - 1);
		ANode topRight = board.GetNode(i - 1, j + 1);
		if(top != null)
		{
			
			if(top.item == null && top.CanGoThrough)
			{
				// The path only extends upward once GetSourceNode confirms a source exists;
				// otherwise control falls through to the diagonal checks.
				if(top.GetSourceNode(1) != null)
				{
					movePath.AddRange(top.GetMovePath(depth+1));
					return movePath;
				}
			}else 
			{
				if(top.item != null && ItemDef.Movable(top.item))
				{
					movePath.Add(top);
					return movePath;
				}else if(!IsPassThrough)
				{
					if(depth%2 == 1)
					{
						if(topLeft != null && topLeft.item != null && ItemDef.Movable(topLeft.item))
						{
							movePath.Add(topLeft);
							return movePath;
						}else if(topRight != null && topRight.item != null && ItemDef.Movable(topRight.item))
						{
							movePath.Add(topRight);
							return movePath;
						}
					}else
					{
						if(topRight != null && topRight.item != null && ItemDef.Movable(topRight.item))
						{
							movePath.Add(topRight);
							return movePath;
						}else if(topLeft != null && topLeft.item != null && ItemDef.Movable(topLeft.item))
						{
							movePath.Add(topLeft);
							return movePath;
						}
					}
				}
			}
		}

		if(!IsPassThrough && topLeft != null)
		{
			if(topLeft.item == null && topLeft.CanStoreItem)
			{
				if(topLeft.GetSourceNode(1) != null)
				{
					movePath.AddRange(topLeft.GetMovePath(depth+1));
					return movePath;
				}
			}else if(topLeft.item != null && ItemDef.Movable(topLeft.item))
			{
				movePath.Add(topLeft);
				return movePath;
			}
		}

		if(!IsPassThrough && topRight != null)
		{
			if(topRight.item == null && topRight.CanStoreItem)
			{
				if(topRight.GetSourceNode(1) != null)
				{
					movePath.AddRange(topRight.GetMovePath(depth+1));
					return movePath;
				}
			}else if(topRight.item != null && ItemDef.Movable(topRight.item))
			{
				movePath.Add(topRight);
				return movePath;
			}
		}
		
		return movePath;
	}
	private void _ShowSpawnEffect(Vector3 vPos, int nItemColor)
	{
		// Tints every particle system in the pooled spawn effect with the color mapped from
		// nItemColor.
		Color color = Configure.ItemToTimerColor(nItemColor);

		GameObject effect = UnityPooler.GameObjectPool.Get(Resources.Load<GameObject>("Effects/General/AI/fx_ai_ability_spawn"));

		var points = effect.GetComponentsInChildren<ParticleSystem>();
		foreach (var item in points)
		{
			var main = item.main;
			main.startColor = color;
		}
		if(effect != null)
		{
			effect.transform.position = vPos;
		}
	}

	/// <summary>
	/// Removes one HP level per call, HP_3 to HP_2 to HP_1; on HP_1 it destroys the block and drops
	/// this node from the stage's ATKNodes. Nothing happens behind an obstacle guard, without an
	/// active HP block, or when the item's type is not HP-breakable, unless forceRemoveHP is set.
	/// </summary>
	public void HpExplode(bool forceRemoveHP)
	{
		if(HasObstacleGuard)
			return;

		if(hp == null || !hp.gameObject.activeInHierarchy)
			return;

		if(item != null && !ItemDef.IsHPBreakable(item.type) && !forceRemoveHP)
			return;

		// The stage is notified on every accepted hit, before the HP level changes.
		SceneSingleton<OpponentStage>.Instance.OnHPBlockExplode();
		if(hp.type == HP_TYPE.HP_3)
		{
			hp.type = HP_TYPE.HP_2;
		}else if(hp.type == HP_TYPE.HP_2)
		{
			hp.type = HP_TYPE.HP_1;
		}else if(hp.type == HP_TYPE.HP_1)
		{
			Destroy(hp.gameObject);
			hp = null;

			SceneSingleton<OpponentStage>.Instance.ATKNodes.Remove(this);
		}
		
	}
	/// <summary>
	/// Removes the HP block outright, but only when the node also holds an item.
	/// </summary>
	public void DestroyATK()
	{
		if(hp != null && item != null)
		{
			Destroy(hp.gameObject);
			SceneSingleton<OpponentStage>.Instance.ATKNodes.Remove(this);
			hp = null;
		}
	}
	/// <summary>
	/// Releases only the node-level obstacle and clears its reference; an obstacle attached to the
	/// item is left untouched.
	/// </summary>
	public void ObstacleExplode()
	{
		if(obstacle != null)
		{
			obstacle.Release();
			obstacle = null;
		}
	}

}
