/*
 * Drives the match HUD: team slots, damage and score readouts, PvE objectives, move and time
 * limits, and the duel minimap with its countdown. Init must run first, because it stores the two
 * characters that later score, move and win checks read. SetToStartPosition captures the resting
 * positions of the banner and minimap and pushes them off screen; Show, ActivateMinimap and
 * InitObjectives then tween them back in. Once StartTimerUpdate begins, RunTimer polls PlayManager
 * every tenth of a second to refresh the clocks and send the win result. Animations use both
 * DOTween and LeanTween, sometimes on the same object.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

//! user interface controller
public class UIController : SceneSingleton<UIController>
{
	//---------------------------------------------------------------------------------------------
	// global static fields
	//---------------------------------------------------------------------------------------------	
	public static bool IsMinimapOpen = false;
	//---------------------------------------------------------------------------------------------
	// inspector
	//---------------------------------------------------------------------------------------------
	public GameObject goCreatures;
	[Header("[ Local ]")]
	public TextMeshProUGUI myName;
	public GameObject goLocalTeamSlot;
	/// <summary>
	/// Init indexes slots 0 to 2 directly, so each slot array needs at least three entries.
	/// </summary>
	public UINewTeamSlot[]		newLocalTeamSlots;
	public Image localCursorIcon;
	public RectTransform newAbilitySlots;
	
	[Header("[ DAMAGE ]")]
	public TextMeshProUGUI localDamageText;
	public TextMeshProUGUI localComboText;
	public TextMeshProUGUI localAddDamageText;
	public TextMeshProUGUI localAccumDamageText;
	public GameObject localDamageIcon;
	public TextMeshProUGUI	oppDamageText;
	public TextMeshProUGUI	oppAddDamageText;
	public GameObject oppDamageIcon;
	
	[Header("[ OverTime ]")]
	public GameObject goLocalHistory;
	public GameObject goLocalOverTime;
	public GameObject goOppOverTime;
	
	[Header("[ Opponent ]")]
	public TextMeshProUGUI enemyName;
	public GameObject goOppTeamSlot;
	public UINewTeamSlot[]		newOppTeamSlots;
	public RectTransform newOppSlots;
	public GameObject goOppHistory;

	//----------------------------------------------------------------------------------
	// Puzzle UI
	//----------------------------------------------------------------------------------
	[Header("[ Top UI ]")]
	public GameObject goMinimap;
	public GameObject goOverTimeIcon;
	public GameObject goPause;
	public TextMeshProUGUI minimapTitle;
	public TextMeshProUGUI goOverTimeText;
	public GameObject goWarningText;
	public GameObject goPlayerNameBanner;
	/// <summary>
	/// Resting Y of the name banner, captured by SetToStartPosition and used by Show as the tween
	/// target.
	/// </summary>
	public float fNameBannerPositionY = 0.0f;
	/// <summary>
	/// Resting Y of the minimap, captured by SetToStartPosition and used by ActivateMinimap as the
	/// tween target.
	/// </summary>
	public float fMinimapPositionY = 0.0f;
	
	//----------------------------------------------------------------------------------
	// Chat UI
	//----------------------------------------------------------------------------------
	[Header("[ Chat UI ]")]
	public GameObject goChat;
	public GameObject goDialog;
	public TextMeshProUGUI dialogText;
	
	[Header("[ TeamSlot Tween ]")]
	public TweenPosition[] twMyTeam;
	public TweenPosition[] twOppTeam;
	
	[Header("[ Text ]")]
	public GameObject goTextDock;
	/// <summary>
	/// Pool of floating damage labels; a disabled entry counts as free. ShowDamage creates new
	/// labels under the first entry's parent, so the list starts with at least one entry.
	/// </summary>
	public List<TextMeshProUGUI>	cachedDamages = new List<TextMeshProUGUI>();
	/// <summary>
	/// Pool of flower bursts that pairs with the damage labels; it grows the same way under its
	/// first entry's parent.
	/// </summary>
	public List<Image> cachedDamageImages = new List<Image>();
	public GameObject goDamage;
	
	[Header("[ SeeSaw / Puzzle ]")]
	public GameObject goSeeSaw;
	public GameObject goPuzzle;

	[Header("[ For Puzzle ]")]
	public GameObject goCollection;
	public GameObject goMoves;
	public TextMeshProUGUI limitText;
	public TextMeshProUGUI movesText;
	public TextMeshProUGUI timesText;
	
	public GameObject goObjectives;
	/// <summary>
	/// Filled by AddObjectives in the same order as PvEData.Current.objectives, so an index here
	/// matches the objective's index there.
	/// </summary>
	public List<UICollection> collections = new List<UICollection>();
	
	[Header("[ For NewPvP ]")]
	public TextMeshProUGUI pvpLocalMoveText;
	public TextMeshProUGUI pvpOppMoveText;
	
	//---------------------------------------------------------------------------------------------
	// fields
	//---------------------------------------------------------------------------------------------
	SproutCharacter _localChar;
	/// <summary>
	/// Both characters are set only by Init; the objective, timer, move and point methods read them
	/// afterwards.
	/// </summary>
	SproutCharacter _oppChar;
	
	//---------------------------------------------------------------------------------------------
	// consts     
	// MAGIC_NUM
	//---------------------------------------------------------------------------------------------
	public const float MAX_BAR_WIDTH = 930.0f;
	
	/// <summary>
	/// Becomes true once a time-limited or turn-limited PvE round has started ticking; it is passed
	/// to the pause popup.
	/// </summary>
	bool _pveEngaged = false;
	/// <summary>
	/// Latches after the red pulse on the time text starts, so the looping tween is added once and
	/// CloseTimer knows it must kill it.
	/// </summary>
	bool _timerWarning = false;
	bool _movesWarning = false;

	//---------------------------------------------------------------------------------------------
	// static functions		
	//---------------------------------------------------------------------------------------------
	public static void ActivateMinimap()
	{
		// The minimap exists only in see-saw duels; in any other mode this call does nothing.
		if( PlayManager.IsSeeSawDuel == false )
		{
			return;
		}
		
		{
			// Starting from zero scale makes the minimap pop open to double size over 0.5 s.
			UIController.Instance.goMinimap.transform.localScale = Vector3.zero;
			UIController.Instance.goMinimap.SetActive( true );
			
			UIController.Instance.goMinimap.transform.DOScale( Vector3.one * 2f, 0.5f ).SetEase( Ease.OutExpo );
			// After a 2.3 s hold at double size, the scale and position tweens run together,
			// shrinking to normal size while sliding to the resting Y.
			UIController.Instance.goMinimap.transform.DOScale( Vector3.one, 0.5f ).SetDelay( 2.3f ).SetEase( Ease.OutQuart );
			UIController.Instance.goMinimap.transform.DOLocalMoveY( UIController.Instance.fMinimapPositionY, 0.5f ).SetDelay( 2.3f ).SetEase( Ease.OutQuart ).OnComplete(
				()=>{
					// The opponent camera turns on only after the slide completes, and
					// OnMinimapPressed ignores presses until then.
					SceneSingleton<OpponentStage>.Instance.aiCam.enabled = true;
					SceneSingleton<OpponentStage>.Instance.goBackground.SetActive( false ); 
				}
			);
			
			// The pause button is hidden while the minimap is shown.
			UIController.Instance.goPause.SetActive( false );
		}
	}
	
	//---------------------------------------------------------------------------------------------
	public static void DeActivateMinimap()
	{
		if( PlayManager.IsSeeSawDuel == false )
		{
			return;
		}
		// Turning the camera off also makes OnMinimapPressed ignore presses until ActivateMinimap
		// runs again.
		SceneSingleton<OpponentStage>.Instance.aiCam.enabled = false;
		UIController.Instance.goMinimap.SetActive( false );
	}
	
	//---------------------------------------------------------------------------------------------
	public static void HideUI()
	{
		// Deactivates the whole controller object, so the controller's own Invoke timers and
		// coroutines stop with it.
		UIController.Instance.gameObject.SetActive( false );
	}
	
	//---------------------------------------------------------------------------------------------
	public bool HasPveEngaged
	{
		get { return _pveEngaged; }
	}
	
	//---------------------------------------------------------------------------------------------
	public void Front()
	{
		// In a UI hierarchy the last sibling draws on top, so this brings the HUD in front of its
		// siblings.
		transform.SetAsLastSibling();
	}
	
	//---------------------------------------------------------------------------------------------
	public void Back()
	{
		// As the first sibling, the HUD draws behind its siblings.
		transform.SetAsFirstSibling();
	}
	
	//---------------------------------------------------------------------------------------------
	public void AddMessage(string msg)
	{
		goDialog.SetActive( true );
		dialogText.text = msg;
		
		// Invoke calls HideMessage by name after three seconds, so renaming that method breaks the
		// auto-hide.
		Invoke( "HideMessage", 3f );
	}
	
	//---------------------------------------------------------------------------------------------
	void HideMessage()
	{
		goDialog.SetActive( false );
	}
	
	//---------------------------------------------------------------------------------------------
	string _prevDebugStr = string.Empty;
	/// <summary>
	/// Suppresses a message identical to the one just before it, so a repeating per-frame call logs
	/// once. A null message still logs, but is remembered as an empty string.
	/// </summary>
	public void AddDebug(string msg)
	{
		if( _prevDebugStr.Equals( msg ) )
		{
			return;
		}
		_prevDebugStr = msg ?? string.Empty;
		
		Debug.LogWarning(msg);
	}
	
	//---------------------------------------------------------------------------------------------
	protected override void OnInit()
	{	
		// All three mode panels start hidden; Show picks which ones to reveal.
		goSeeSaw.SetActive( false );
		goPuzzle.SetActive( false );
		goDamage.SetActive( false );
	}
	
	//---------------------------------------------------------------------------------------------
	public void Init(SproutCharacter localChar, SproutCharacter oppChar)
	{
		_localChar = localChar;
		_oppChar = oppChar;
		myName.text = AccountManager.CurrentUser.UserName;
		enemyName.text = oppChar.userName;
		
		// Last creature is on first
		for( int i = 2; i >= 0; i-- )
		{
			// From end to beginning
			// From rear to front
			if( i >= localChar.userCreatures.Count )
			{
				newLocalTeamSlots[i].gameObject.SetActive( false );
			}
			else
			{
				CreatureData cData = localChar.userCreatures[i].cData;
				// A creature entry with no data leaves its slot active but unset.
				if( cData != null )
				{
					newLocalTeamSlots[i].SetCreature( cData, true );
					newLocalTeamSlots[i].hpPosition = 3 - i;
				}
			}
			
			// Outside a duel there is no opposing team, so every opponent slot is hidden whatever
			// the opponent's creature count.
			if( PlayManager.IsSeeSawDuel == false )
			{
				newOppTeamSlots[i].gameObject.SetActive( false );
			}
			else
			{
				if( i >= oppChar.userCreatures.Count )
				{
					newOppTeamSlots[i].gameObject.SetActive( false );
				}
				else
				{
					CreatureData cData = oppChar.userCreatures[i].cData;
					if( cData != null )
					{
						newOppTeamSlots[i].SetCreature( cData, false );
						newOppTeamSlots[i].hpPosition = 3 - i;
					}
				}
			}
		}
		
		goLocalOverTime.SetActive( true );
		goOppOverTime.SetActive( true );
	}
	
	//---------------------------------------------------------------------------------------------
	public void InitObjectives()
	{
		// The panel's resting local position is saved before the panel is moved away, so the
		// LeanTween step can bring it back there.
		Vector3 anchorPos = new Vector3(goObjectives.transform.localPosition.x, goObjectives.transform.localPosition.y, 0);
		
		goObjectives.SetActive( true );
		// The panel enters from off screen at double scale.
		goObjectives.transform.localPosition = new Vector3( -1500, -500, 0);
		goObjectives.transform.localScale = Vector3.one * 2f;
		
		TweenPosition tweenPosition =  goObjectives.GetComponent<TweenPosition> ();
		// A lone objective is centred in the layout instead of using the default alignment.
		if( PvEData.Current.objectives.Count == 1)
		{
			goCollection.GetComponent<HorizontalLayoutGroup> ().childAlignment = TextAnchor.MiddleCenter;
		}

		// The DOTween slide targets the controller's own local X. When it finishes, the objective
		// icons start spawning, while LeanTween independently shrinks the panel and moves it to
		// its saved anchor after 1.5 s.
		goObjectives.transform.DOLocalMoveX( base.transform.localPosition.x, 0.5f ).SetEase( tweenPosition.animationCurve ).OnComplete(()=>
			{
					StartCoroutine( AddObjectives() );
			}
		);
		

		
		LeanTween.scale(goObjectives, Vector3.one, 0.5f).setDelay(1.5f);
		LeanTween.moveLocal (goObjectives, anchorPos, 0.5f).setDelay(1.5f);
	}

	//---------------------------------------------------------------------------------------------
	IEnumerator AddObjectives()
	{
		// One icon is added every 0.2 s. Each icon's scale-in is delayed a further 0.3 s times its
		// index, so the third icon (i = 2) is created at 0.6 s and starts growing 0.6 s after
		// that.
		for( int i = 0; i < PvEData.Current.objectives.Count; i++ )
		{
			yield return new WaitForSeconds( 0.2f );
			
			PvEObjective pveObj = PvEData.Current.objectives[i];
			// The prefab is instantiated even when it lacks a UICollection; such an entry is
			// neither configured nor added to collections.
			GameObject newObj = Util.AddChild( goCollection, Resources.Load<GameObject>( "Prefabs/UI/List/Collection" ) );
			UICollection collection = newObj.GetComponent<UICollection>();
			if( collection != null )
			{
				if( pveObj.objective.type == OBJECTIVE_TYPE.GEM )
				{
					collection.icon.sprite = Configure.ItemSprite( pveObj.objective.variable );
				}
				else if( pveObj.objective.type == OBJECTIVE_TYPE.OBSTACLE )
				{
					collection.icon.sprite = Configure.ObstacleSprite( pveObj.objective.variable );
				}
				else if( pveObj.objective.type == OBJECTIVE_TYPE.BLOCK )
				{
			        SpriteRenderer spr = CachedResources.Load<SpriteRenderer>( HPData.GetAttackPrefab( ATTACK_TYPE.ATTACK_CREATURE1 ) );
					collection.icon.sprite = spr.sprite;
				}
				else if( pveObj.objective.type == OBJECTIVE_TYPE.POWERGEM_BOMB )
				{
					collection.icon.sprite = Configure.PowerGemBombSprite();
				}
				else if( pveObj.objective.type == OBJECTIVE_TYPE.POWERGEM_SWEEP )
				{
					collection.icon.sprite = Configure.PowerGemSweepSprite();
				}
				else if( pveObj.objective.type == OBJECTIVE_TYPE.POWERGEM_RAINBOW )
				{
					collection.icon.sprite = Configure.ItemSprite( ITEM_TYPE.GEM_RAINBOW );
				}
				else if( pveObj.objective.type == OBJECTIVE_TYPE.DAMAGE )
				{
					// Damage objectives get a 200-unit blob icon, and their count and completion
					// marks are shifted to (50, -30) to fit it.
					collection.icon.sprite = Configure.BlobSprite();	
					RectTransform rcimgTransform = collection.icon.gameObject.GetComponent<RectTransform>();
					rcimgTransform.sizeDelta = Vector2.one * 200;
					collection.icon.transform.localPosition = Vector2.up * 20;
					collection.count.transform.localPosition = new Vector3( 50, -30, 0);
					collection.goCompleted.transform.localPosition = new Vector3( 50, -30, 0);
				}
				
				int remainCount = pveObj.count;
				if( pveObj.objective.type == OBJECTIVE_TYPE.BLOCK )
				{	
					// Block objectives show the local character's current attack-block count
					// instead of the objective's configured count.
					remainCount = _localChar.CurrentAttackBlock;
				}
				
				collection.SetInfo( pveObj.objective.type, pveObj.objective.variable, pveObj.objective.color , remainCount, pveObj.objective.type == OBJECTIVE_TYPE.DAMAGE );
				
				// New entries start at zero scale and appear through the delayed DOScale below.
				newObj.transform.localScale = Vector3.zero;
				collections.Add( collection );
				
				collection.transform.DOScale( Vector3.one, 0.3f ).SetEase( Ease.OutBack ).SetDelay( 0.3f * i );
			}
		}
	}
	
	//---------------------------------------------------------------------------------------------
	public UICollection GetObjective(int index)
	{
		// An out-of-range index returns null instead of throwing.
		if( index < 0 || index >= collections.Count )
		{
			return null;
		}
		return collections[index];
	}
	
	//---------------------------------------------------------------------------------------------

	public UICollection GetObjective(Item item)
	{
		for( int i = 0; i < collections.Count; i++ )
		{
			if( collections[i].objType == OBJECTIVE_TYPE.GEM )
			{
				if( collections[i].color == item.color )
				{
					if( collections[i].IsCompleted == false )
					{
						return collections[i];
					}
                }
			}
			else if( collections[i].objType == OBJECTIVE_TYPE.POWERGEM_SWEEP )
			{
				if( ItemDef.IsColPowerGem( item ) || ItemDef.IsRowPowerGem(item) )
				{
					if( collections[i].IsCompleted == false )
					{
						return collections[i];
					}
				}	
			}
			else if( collections[i].objType == OBJECTIVE_TYPE.POWERGEM_BOMB )
			{
				if( ItemDef.IsBombPowerGem( item ) )
				{
					if( collections[i].IsCompleted == false )
					{
						return collections[i];
					}
				}
			}
			else if( collections[i].objType == OBJECTIVE_TYPE.POWERGEM_RAINBOW )
			{
				if( ItemDef.IsRainBow( item ) )
				{
					if( collections[i].IsCompleted == false )
					{
						return collections[i];
					}
				}
			}
		}
		return null;
	}
	
	//---------------------------------------------------------------------------------------------
	public UICollection GetObjective(HPBlock block)
	{
		for( int i = 0; i < collections.Count; i++ )
		{
			if( collections[i].objType == OBJECTIVE_TYPE.BLOCK )
			{
				if( collections[i].IsCompleted == false )
				{
					return collections[i];
				}
			}
		}
		return null;
	}
	
	//---------------------------------------------------------------------------------------------
	public UICollection GetObjectiveDamage()
	{
		if( collections[0].IsCompleted == false )
		{
			return collections[0];
		}
		return null;
	}
	
	//---------------------------------------------------------------------------------------------
	public UICollection GetObjective(Obstacle obs)
	{
		// Obstacles match on the collection's item type, and the first unfinished match wins.
		for( int i = 0; i < collections.Count; i++ )
		{
			if( collections[i].objType == OBJECTIVE_TYPE.OBSTACLE )
			{
				if( collections[i].itemType == obs.type )
				{
					if( collections[i].IsCompleted == false )
					{
						return collections[i];
					}
				}
			}
		}
		return null;
	}
	
	//---------------------------------------------------------------------------------------------
	public bool IsLevelCompleted()
	{
		// An inactive objectives panel (no PvE objectives shown) always reads as not completed. An
		// active panel with an empty list reads as completed.
		if( goObjectives.activeInHierarchy == false )
		{
			return false;
		}

		for(int i = 0; i < collections.Count; i++)
		{
			if( collections[i].IsCompleted == false )
			{
				return false;
			}
		}

		return true;
	}
	
	//---------------------------------------------------------------------------------------------
	public void Show()
	{
		// Outside a duel the puzzle panel shows either a moves counter or a clock, depending on
		// the limit type.
		if( PlayManager.IsSeeSawDuel == false )
		{
			goSeeSaw.SetActive( false );
			goPuzzle.SetActive( true );
			goDamage.SetActive( false );
			
			if( PlayManager.LimitType == LIMIT_TYPE.TURN )
			{
				timesText.gameObject.SetActive( false );
				movesText.gameObject.SetActive( true );
				limitText.text = LocalizationData.Get( "LABEL_MOVES_LEFT" );
				movesText.text = string.Format( "{0}", PlayManager.MovesLeft );
			}
			else if( PlayManager.LimitType == LIMIT_TYPE.TIME )
			{
				// Unlike the moves label, this label is a literal string rather than a
				// localization key.
				limitText.text ="Time Left";
				movesText.gameObject.SetActive( false );
				timesText.gameObject.SetActive( true );
			}
			
			// In see-saw single mode the opponent damage text shows the first objective's target
			// count, and stays hidden when there is no PvE data or no objectives.
			if( PlayManager.IsSeeSawSingle )
			{
				oppDamageText.enabled = false;
				if( PvEData.Current != null )
				{
					if( PvEData.Current.objectives.Count > 0 )
					{
						PvEObjective obj_ = PvEData.Current.objectives[0];
						oppDamageText.enabled = true;
						oppDamageText.text = obj_.count.ToString();
					}
				}
			}
		}
		else
		{
			goSeeSaw.SetActive( true );
			goPuzzle.SetActive( false );
			goDamage.SetActive( true );
			
			// Duels show the see-saw and damage panels and refresh both move counters right away.
			UpdateMoves();
		}
	
		goPlayerNameBanner.SetActive( true );
		// The banner tweens back to the Y that SetToStartPosition saved, so that call must come
		// first.
		goPlayerNameBanner.transform.DOLocalMoveY( fNameBannerPositionY, 1f ).SetEase( Ease.OutQuart );
		
		goLocalTeamSlot.SetActive( true );
		foreach( TweenPosition tween in twMyTeam )
		{
			if( tween != null )
			{
				tween.PlayForward();
			}
		}
		
		goOppTeamSlot.SetActive( true );
		foreach( TweenPosition tween in twOppTeam )
		{
			if( tween != null )
			{
				tween.PlayForward();
			}
		}
		
		if (PlayManager.IsPvE)
		{
			// Objectives are built last, so they animate in on top of the rest of the HUD
			// entrance.
			InitObjectives();
		}
	}
	
	//---------------------------------------------------------------------------------------------
	public void Hide()
	{
		// Reverses the team-slot entrance tweens played by Show.
		foreach( TweenPosition tween in twMyTeam )
		{
			if( tween != null )
			{
				tween.PlayReverse();
			}
		}
		foreach( TweenPosition tween in twOppTeam )
		{
			if( tween != null )
			{
				tween.PlayReverse();
			}
		}
	}
	
	//---------------------------------------------------------------------------------------------
	public void RunMoves()
	{
		// The moves bar slides to anchored X 0 only outside duels; duels use their own per-player
		// move counters.
		if( PlayManager.IsSeeSawDuel == false )
		{
			goMoves.SetActive( true );
			goMoves.GetComponent<RectTransform>().DOAnchorPosX( 0, 0.5f );
		}
	}

	public void SetToStartPosition ()
	{
		goMinimap.SetActive(false);
		// The current Y is stored as the resting position before the offset, so calling this twice
		// in a row would store the offset position instead.
		fMinimapPositionY = goMinimap.transform.localPosition.y;
		Debug.Log (fMinimapPositionY);
		// A zero-length tween places the minimap 300 units below its resting Y, ready for
		// ActivateMinimap to slide it up.
		goMinimap.transform.DOLocalMoveY ( fMinimapPositionY - 300, 0f);
		goDamage.SetActive(false);
		goPlayerNameBanner.SetActive(false);
		fNameBannerPositionY = goPlayerNameBanner.transform.localPosition.y;
		Debug.Log( fNameBannerPositionY );
		// The banner is placed 400 units above its resting Y; Show tweens it back down.
		goPlayerNameBanner.transform.DOLocalMoveY( fNameBannerPositionY + 400, 0);
		
		goLocalTeamSlot.SetActive(false);
		foreach( TweenPosition tween in twMyTeam )
		{
			if( tween != null )
			{
				// Rewinding the slot tweens lets Show's PlayForward replay the entrance from the
				// start.
				tween.ResetToBeginning();
			}
		}
		
		goOppTeamSlot.SetActive(false);
		foreach( TweenPosition tween in twOppTeam )
		{
			if( tween != null )
			{
				tween.ResetToBeginning();
			}
		}
		
		goCreatures.SetActive(true);
	}

	//---------------------------------------------------------------------------------------------
	public void AddLocalHistory(int nPowerupType )
	{
		// Adds an icon to the local power-up history list. The icon is loaded as an Image prefab
		// from the power-up's iconSymbol path and its sprite overrides the item's icon; if that
		// load fails, the prefab's default icon stays.
		PowerUpData powerupData = PowerUpData.GetByType( nPowerupType );
		GameObject obj = Util.AddChild( goLocalHistory, Resources.Load<GameObject>( "Prefabs/UI/List/ActiveHistoryItem" ) );
		UIHistoryItem history = obj.GetComponent<UIHistoryItem>();
		if( history != null )
		{
			Image icon = Resources.Load<Image>( powerupData.iconSymbol );
			if( icon != null )
			{
				history.icon.overrideSprite = icon.sprite;
			}
		}	
	}
	
	//---------------------------------------------------------------------------------------------
	public void AddOppHistory(int nPowerupType)
	{
		// Same as AddLocalHistory, but the icon goes into the opponent's history list.
		PowerUpData powerupData = PowerUpData.GetByType( nPowerupType );
		
		GameObject obj = Util.AddChild( goOppHistory, Resources.Load<GameObject>( "Prefabs/UI/List/ActiveHistoryItem" ) );
		UIHistoryItem history = obj.GetComponent<UIHistoryItem>();
		if( history != null )
		{
			Image icon = Resources.Load<Image>( powerupData.iconSymbol );
			if( icon != null )
			{
				history.icon.overrideSprite = icon.sprite;
			}
		}		
	}
	
	//---------------------------------------------------------------------------------------------
	public void InitTimer()
	{
		// Shows the starting time in mm:ss, e.g. 125.7 s gives 125.7 / 60 = 2 and 125.7 % 60 = 5,
		// so "2:05". Duels write it to the minimap title; other modes write it to the puzzle
		// clock.
		float fInitialTime = 0f;
		if( PlayManager.IsSeeSawDuel )
		{
			fInitialTime = PlayManager.DuelPlayTimeLeft;
			minimapTitle.text = string.Format( "{0}:{1:D2}", (int)(fInitialTime / 60), (int)(fInitialTime % 60) );
		}
		else
		{
			fInitialTime = PlayManager.PvETimeLeft;
			timesText.text = string.Format( "{0}:{1:D2}", (int)(fInitialTime / 60), (int)(fInitialTime % 60) );
		}
	}
	
	//---------------------------------------------------------------------------------------------
	public void SetTimer()
	{
		// Unlike InitTimer, both branches read CurrentTimeLeft; only the target label differs.
		float fInitialTime = 0f;
		if( PlayManager.IsSeeSawDuel )
		{
			fInitialTime = PlayManager.CurrentTimeLeft;
			minimapTitle.text = string.Format( "{0}:{1:D2}", (int)(fInitialTime / 60), (int)(fInitialTime % 60) );
		}
		else
		{
			fInitialTime = PlayManager.CurrentTimeLeft;
			timesText.text = string.Format( "{0}:{1:D2}", (int)(fInitialTime / 60), (int)(fInitialTime % 60) );
		}
	}
	
	//---------------------------------------------------------------------------------------------
	public void StartTimerUpdate()
	{
		if( PlayManager.LimitType == LIMIT_TYPE.TIME )
		{
			// Only a time-limited round marks PvE as engaged here; turn-limited rounds are marked
			// by UpdateMoves.
			_pveEngaged = true;
		}
			
		// RunTimer is invoked by name every 0.1 s until CloseTimer cancels it.
		InvokeRepeating("RunTimer", 0f, 0.1f );
	}

	//---------------------------------------------------------------------------------------------
	public void CloseTimer()
	{
		CancelInvoke("RunTimer");
		
		// kill tween using timesText
		if( _movesWarning )
		{
			// The red pulses loop forever, so they are killed by target without completing, and
			// the colour is put back to white by hand.
			DOTween.Kill( movesText, false );
			movesText.color = Color.white;
		}
		
		if( _timerWarning )
		{
			DOTween.Kill( timesText, false );
			timesText.color = Color.white;
		}
	}
	
	//---------------------------------------------------------------------------------------------
	void RunTimer()
	{
		float fTimeUp = PlayManager.CurrentTimeLeft;
		
		// Both clock labels are refreshed on every tick whatever the mode, in the same mm:ss
		// format as InitTimer.
		minimapTitle.text = string.Format( "{0}:{1:D2}", (int)(fTimeUp / 60), (int)(fTimeUp % 60) );
		timesText.text = string.Format( "{0}:{1:D2}", (int)(fTimeUp / 60), (int)(fTimeUp % 60) );
		
		// Below 20 seconds the time text starts pulsing red; the flag keeps a second infinite loop
		// from stacking on it.
		if( _timerWarning == false  &&  fTimeUp < 20 )
		{
			timesText.DOColor( new Color( 1f, 0f, 0f ), 0.5f ).SetLoops( -1, LoopType.Yoyo );
			_timerWarning = true;
		}
		
		// For time-limited PvE, a completed level reports a player win, and otherwise running out
		// of time reports the AI win. The check repeats every tick until the timer is closed.
		if( PlayManager.LimitType == LIMIT_TYPE.TIME && PlayManager.IsSeeSawDuel == false )
		{
			if( SceneSingleton<PlayStage>.Instance.IsLevelCompleted() )
			{
				NetworkSender.SendPlayerWin( 1 );
			}
			else if( PlayManager.IsTimeOver == true )
			{
				NetworkSender.SendPlayerWinAI( 1 );
			}	
		}
		
		if( PlayManager.IsSeeSawDuel == true )
		{
			// In the last 16 seconds of a duel the time-left popup opens once, and IsMinimapOpen
			// decides whether the countdown appears in the minimap title or in the warning text
			// and popup as whole seconds.
			if( fTimeUp < 16f )
			{
				if( TimeLeftPopup.IsOn == false )
				{
					TimeLeftPopup.Open();
					goOverTimeIcon.SetActive( true );
            	}
				
					if( IsMinimapOpen )
					{
						minimapTitle.enabled = true;
                    	goWarningText.SetActive(false);
                   		TimeLeftPopup.ShowTimer(false);
					}
					else
					{
					 	minimapTitle.enabled = false;
						goWarningText.SetActive(true);
						TimeLeftPopup.ShowTimer(true);
						TimeLeftPopup.SetTimer( string.Format( "{0}", (int)(fTimeUp) ) );
					}
			}
		
			// When both sides are out of moves, or time is over, the higher score wins. A tie goes
			// to the lower charId, so the local player wins only when their charId is smaller;
			// every other case reports the AI win.
			if( _localChar.CurrentMoves <= 0 && _oppChar.CurrentMoves <= 0 )
			{
				// set winner
				if( _localChar.CurrentScore > _oppChar.CurrentScore )
				{
					NetworkSender.SendPlayerWin( 1 );
				}
				else if( _localChar.CurrentScore == _oppChar.CurrentScore && _localChar.charId < _oppChar.charId )
				{
					NetworkSender.SendPlayerWin( 1 );
				}
				else
				{	
					NetworkSender.SendPlayerWinAI( 1 );
				}
			}
			else if( PlayManager.IsTimeOver == true )
			{
				// set winner
				if( _localChar.CurrentScore > _oppChar.CurrentScore )
				{
					NetworkSender.SendPlayerWin( 1 );
				}
				else if( _localChar.CurrentScore == _oppChar.CurrentScore && _localChar.charId < _oppChar.charId )
				{
					NetworkSender.SendPlayerWin( 1 );
				}
				else
				{
					NetworkSender.SendPlayerWinAI( 1 );
				}
			}
			else if( PlayManager.IsDuelOverTime == true )
			{
				goOverTimeIcon.SetActive( true );
				goLocalOverTime.SetActive( true );
				goOppOverTime.SetActive( true );
				
				minimapTitle.fontSize = 48;
				minimapTitle.alignment = TextAlignmentOptions.Bottom;
			}
			
			// Once the clock reaches zero, the overtime label switches to the localized match-over
			// text.
			if( fTimeUp <= 0 )
			{
			 		goOverTimeText.text = LocalizationData.Get( "LABEL_MATCH_OVER" );
			}
		}
	}
	
	//---------------------------------------------------------------------------------------------
	public void AddDotDamage(int nDamage)
	{	
		// Damage over time is applied as a negative point change to the local character.
		_localChar.AddPoint( -nDamage );
	}	
	
	//---------------------------------------------------------------------------------------------
	public void AddOppDotDamage(int nDamage)
	{
		_oppChar.AddPoint( -nDamage );
	}
	
	//---------------------------------------------------------------------------------------------
	public void ShowDamageGrowIn()
	{
		// Only see-saw single mode uses this: the damage readouts and icons grow from zero to full
		// size over 0.5 s, and the local total starts at "0".
		if( PlayManager.IsSeeSawSingle )
		{
		    goDamage.SetActive( true );
			
			localDamageText.enabled = true;
		    localDamageText.text = "0";
		
			localDamageText.transform.localScale = Vector3.zero;
			oppDamageText.transform.localScale = Vector3.zero;
			localDamageIcon.transform.localScale = Vector3.zero;
			oppDamageIcon.transform.localScale = Vector3.zero;
			LeanTween.scale(localDamageIcon, Vector3.one, 0.5f);
			LeanTween.scale(oppDamageIcon, Vector3.one, 0.5f);
			LeanTween.scale(localDamageText.gameObject, Vector3.one, 0.5f);
			LeanTween.scale(oppDamageText.gameObject, Vector3.one, 0.5f);
		}
	}
	
	//---------------------------------------------------------------------------------------------
	public void ShowDamage(int accumDamage, int damage, Vector3 pos)
	{
		TextMeshProUGUI selectedDamageText = null;
        // Reuses the first disabled label and flower in the pools; when none is free, a new one is
        // created from its prefab and added to the pool.
        for (int i = 0; i < cachedDamages.Count; i++)
        {
            TextMeshProUGUI cachedText = cachedDamages[i];
            // search vacant
            if (cachedText.enabled == false)
            {
                selectedDamageText = cachedText;
                break;
            }
        }

        Image selectedDamageImage = null;
        for (int i = 0; i < cachedDamageImages.Count; i++)
        {
            Image cachedImage = cachedDamageImages[i];
            if (cachedImage.enabled == false)
            {
                selectedDamageImage = cachedImage;
                break;
            }
        }

        if (selectedDamageText == null)
        {
            // create new one
            GameObject obj = Util.AddChild(cachedDamages[0].transform.parent.gameObject, Resources.Load<GameObject>("Prefabs/UI/DamageText"));
            selectedDamageText = obj.GetComponent<TextMeshProUGUI>();

            cachedDamages.Add(selectedDamageText);
        }

        if (selectedDamageImage == null)
        {
            // create new one
            GameObject obj = Util.AddChild(cachedDamageImages[0].transform.parent.gameObject, Resources.Load<GameObject>("Prefabs/UI/DamageFlower"));
            selectedDamageImage = obj.GetComponent<Image>();

            cachedDamageImages.Add(selectedDamageImage);
        }

        if (selectedDamageText != null)
        {
            selectedDamageText.enabled = true;
            selectedDamageText.transform.position = pos;
            selectedDamageText.text = damage.ToString();
            // The rise and the move run together on the same transform. The label lifts 30 units
            // while flying to the accumulated-damage text over 0.7 s, and then hands its value to
            // that text.
            selectedDamageText.transform.DOLocalMoveY(selectedDamageText.transform.localPosition.y + 30, 0.3f);
            selectedDamageText.transform.DOMove(new Vector3(localAccumDamageText.transform.position.x, localAccumDamageText.transform.position.y, 0), 0.7f).OnComplete(() =>
            {
                {
                    selectedDamageText.enabled = false;
                    localAccumDamageText.enabled = true;
                    localAccumDamageText.text = accumDamage.ToString();

                    // The accumulated text pops to 1.2 scale from 0.7 s to 0.9 s, then shrinks to
                    // zero from 0.9 s to 1.1 s, after which it is hidden.
                    localAccumDamageText.transform.DOScale(1.2f, 0.2f).SetEase(Ease.OutBounce);
                }
            });

            localAccumDamageText.transform.DOScale( 0f, 0.2f ).SetEase(Ease.InExpo).SetDelay(0.9f).OnComplete(() =>
            {
                localAccumDamageText.enabled = false;
            });
        }

        if (selectedDamageImage != null)
        {
            selectedDamageImage.enabled = true;
            selectedDamageImage.transform.position = pos;
            // Colour is reset to opaque white because the previous use faded the flower to zero
            // alpha.
            selectedDamageImage.color = Color.white;

            // The flower doubles in size while fading out over 0.7 s, and is then hidden and
            // rescaled to 1 for reuse.
            selectedDamageImage.transform.DOScale(2, 0.7f);
            selectedDamageImage.DOFade(0, 0.7f).OnComplete(()=>{
            selectedDamageImage.enabled = false;
            selectedDamageImage.transform.localScale = Vector3.one;
            });

        }
    }

	//---------------------------------------------------------------------------------------------
	public void UpdateLocalPoint(int nScore, int nDamage, int nCombo = 0)
	{	
		if( localAddDamageText.enabled == false )
		{
			localAddDamageText.enabled = true;
		}
		
		UICollection collectTarget = null;
		// In see-saw single mode the damage objective is pre-credited at once. The same captured
		// collection receives the full CollectDamage when the animation ends, even if it completes
		// in between.
		if( PlayManager.IsSeeSawSingle )
		{
			collectTarget = GetObjectiveDamage();
			if( collectTarget != null )
			{
				collectTarget.PreCollectDamage( nDamage );
			}
		}
		
		// The label's starting Y is captured so it can snap back after sliding to Y 0.
		float originAddTextY = localAddDamageText.transform.localPosition.y;
		
		localAddDamageText.text = string.Format( "+{0}", nDamage );
		localAddDamageText.transform.DOLocalMoveY( 0.0f, 1f ).OnComplete(()=>
			{	
				localAddDamageText.enabled = false;
				localAddDamageText.transform.DOLocalMoveY( originAddTextY, 0.0f );
				
				if( localDamageText.enabled == false )
				{
					localDamageText.enabled = true;
				}
					
				// Update Damage
				localDamageText.text = string.Format( "{0}", _localChar.CurrentScore );
				
				// The combo count is shown one lower than passed, e.g. nCombo 3 gives "Combo x2";
				// 1 or less hides the combo label.
				if( nCombo > 1 )
				{
					localComboText.gameObject.SetActive(true);
					localComboText.text = string.Format("Combo x{0}", nCombo - 1);
				}
				else
				{
					localComboText.gameObject.SetActive(false);
				}
				
				localDamageText.transform.DOScale(Vector3.one*1.5f, 0.2f);
				localDamageText.color = Color.yellow;
				// The scale-back tween starts after 0.4 s, so the total stays at 1.5 scale and
				// yellow until then before returning to white.
				localDamageText.transform.DOScale(Vector3.one*1.0f, 0.1f).SetDelay(0.4f).OnComplete(()=>
					{
						localDamageText.color = Color.white;
					}
				);
				
				// One ping-pong loop bumps the icon to 1.2 scale and back.
				LeanTween.scale(localDamageIcon, Vector3.one*1.2f, 0.2f).setLoopPingPong(1);
				
				if( PlayManager.IsSeeSawSingle )
				{
					if( collectTarget != null )
					{
						collectTarget.CollectDamage( nDamage );
					}
				}
			}
		);
	}
	
	//---------------------------------------------------------------------------------------------
	public void UpdateOppPoint(int nScore, int nDamage)
	{
		if( oppAddDamageText.enabled == false )
		{
			oppAddDamageText.enabled = true;
		}
		
		// Mirrors UpdateLocalPoint for the opponent, without combo, colour flash or objective
		// credit.
		float originAddTextY = oppAddDamageText.transform.localPosition.y;
		
		oppAddDamageText.text = string.Format( "+{0}", nDamage );
		oppAddDamageText.transform.DOLocalMoveY( 0.0f, 1f ).OnComplete(()=>
			{	
				oppAddDamageText.enabled = false;
				oppAddDamageText.transform.DOLocalMoveY( originAddTextY, 0.0f );
				
				if( oppDamageText.enabled == false )
				{
					oppDamageText.enabled = true;
				}
				
				// Update Damage
				oppDamageText.text = string.Format( "{0}", _oppChar.CurrentScore );
				
				oppDamageText.transform.DOScale(Vector3.one*1.5f, 0.2f);
				oppDamageText.transform.DOScale(Vector3.one*1.0f, 0.1f).SetDelay(0.4f);
				LeanTween.scale(oppDamageIcon, Vector3.one*1.2f, 0.2f).setLoopPingPong(1);
			}
		);
	}
	
	//---------------------------------------------------------------------------------------------
	public void UpdateMoves()
	{
		if( PlayManager.IsSeeSawDuel )
		{
			pvpLocalMoveText.text = string.Format( "{0}", _localChar.CurrentMoves );
			// Fewer than 4 moves starts an endless red pulse; the IsTweening check stops repeated
			// calls from stacking pulses.
			if( _localChar.CurrentMoves < 4 )
			{
				if( DOTween.IsTweening( pvpLocalMoveText ) == false )
				{
					pvpLocalMoveText.DOColor( new Color( 1f, 0f, 0f ), 0.5f ).SetLoops( -1, LoopType.Yoyo );
				}
			}
			
			pvpOppMoveText.text = string.Format( "{0}", _oppChar.CurrentMoves );
			if( _oppChar.CurrentMoves < 4 )
			{
				if( DOTween.IsTweening( pvpOppMoveText ) == false )
				{
					pvpOppMoveText.DOColor( new Color( 1f, 0f, 0f ), 0.5f ).SetLoops( -1, LoopType.Yoyo );
				}
			}
		}
		else if( PlayManager.LimitType == LIMIT_TYPE.TURN )
		{
			// Refreshing turn-limited moves also marks PvE as engaged. The red pulse starts once
			// when fewer than 5 moves remain and stays until CloseTimer.
			_pveEngaged = true;
			movesText.text = string.Format( "{0}", PlayManager.MovesLeft );
			if( _movesWarning == false && PlayManager.MovesLeft < 5 )
			{
				movesText.DOColor( new Color( 1f, 0f, 0f ), 0.5f ).SetLoops( -1, LoopType.Yoyo );
				_movesWarning = true;
			}
		}
	}

	//---------------------------------------------------------------------------------------------
	public void OnNameDisplayed(GameObject objText)
	{
		// Moves the given text object under the text dock.
		objText.transform.SetParent( goTextDock.transform );
	}
	
	//---------------------------------------------------------------------------------------------
	public void OnMinimapPressed()
	{
		// Presses are ignored until ActivateMinimap's slide has enabled the opponent camera.
		if( SceneSingleton<OpponentStage>.Instance.aiCam.enabled == false )
		{	
			return;
		}
		
		SceneSingleton<OpponentStage>.Instance.ToggleCamera(); 
	}
	
	//---------------------------------------------------------------------------------------------
	public void OnChatPressed()
	{
		ChatPopup.Open();
	}
	
	//---------------------------------------------------------------------------------------------
	public void OnPausePressed()
	{
		// The pause popup gets whether the PvE limit has started counting down.
		PausePopup.Open( _pveEngaged );
	}
	
	//---------------------------------------------------------------------------------------------
	public void OnExitPressed()
	{
		// Disconnects first, if connected, and then loads the lobby.
		if (NetworkManager.IsConnected)
			NetworkManager.Instance.OnLocalDisconnected();

		SceneLoading.MoveLobby( 2 );
	}
	
	//---------------------------------------------------------------------------------------------
	public void OnTestAttackPressed()
	{
	}
	
	//---------------------------------------------------------------------------------------------
	public void OnTestAttack2Pressed()
	{
		SceneSingleton<PlayStage>.Instance.GenerateRainbow( 0, 1 );
	}
}
