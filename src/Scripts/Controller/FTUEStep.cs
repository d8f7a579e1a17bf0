/*
 * Runs one step of a scripted first-time tutorial and chains it to the steps after it. Open saves
 * the step number, fills and sizes the chat bubble, does the setup for this group, part (the
 * static FTUEPopup.CURRENTPART) and stepNo in OnOpen, and can hold back the chat for delayChat
 * seconds. It also sends a funnel analytics event. Close runs the matching teardown in OnClose,
 * hides this object, and then opens nextStep with the same callback, or calls the callback with
 * true when there is no next step. Steps therefore form a linked chain that Close walks, and many
 * steps change shared scene singletons, board sorting orders, swap locks and completion flags
 * stored through SecurityPlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using UnityEngine.Analytics;

public class FTUEStep : MonoBehaviour
{
	/// <summary>
	/// Chooses the branch in SetFTUETexts, SetActionPosition, OnOpen and OnClose. Any value other
	/// than Lobby, Gacha, Upgrade or Arena falls into the final match branch and uses the "_MATCH"
	/// text key.
	/// </summary>
	public FTUEStepGroup group;
	/// <summary>
	/// Close opens this step with the callback it received, so the callback fires only from the
	/// last step of a chain. Gacha step 1 can set this to null while it closes, which ends the
	/// chain early.
	/// </summary>
	public FTUEStep		nextStep;
	/// <summary>
	/// Sent as "funnel_step" in the analytics event raised on every Open.
	/// </summary>
	public string		funnelString;

	/// <summary>
	/// When the chat is delayed, the Image on this object is made transparent and its Button is
	/// disabled until OnOpenChat. Gacha steps also move it over the element to press.
	/// </summary>
	public GameObject	goMask;
	/// <summary>
	/// Chat bubble. Its first TextMeshProUGUI child becomes msg, and its RectTransform height is
	/// recomputed from the text in SetFTUETexts.
	/// </summary>
	public GameObject	goChat;
	/// <summary>
	/// Replaced in SetFTUETexts whenever goChat is set, so the assigned value matters only for
	/// steps that have no chat.
	/// </summary>
	public TextMeshProUGUI	msg;
	/// <summary>
	/// Pointer that SetActionPosition moves onto the target button. Every use is null-checked, so
	/// steps without a finger skip it.
	/// </summary>
	public Transform	tfFinger;
	/// <summary>
	/// Together with group and CURRENTPART, picks the actions and the text key. It is saved through
	/// FTUEPopup.Save on each Open.
	/// </summary>
	public int			stepNo;

	/// <summary>
	/// Seconds before the chat, mask, finger and delayedObjects appear. A value of 0 or less shows
	/// everything at once and makes the step interactive immediately.
	/// </summary>
	[Header ( "[ Open Chat ]" )]
	public float		delayChat;
	/// <summary>
	/// Deactivated in Open and reactivated in OnOpenChat, but only when delayChat is above 0.
	/// Otherwise they are left as they are.
	/// </summary>
	public GameObject[] delayedObjects;

	#region Auto Skip
	/// <summary>
	/// A positive duration closes the step automatically after that many seconds. Close cancels the
	/// pending call, so a step closed earlier is not closed a second time.
	/// </summary>
	[Header ( "[ Auto Skip ]" )]
	public float		duration;
	#endregion // Auto Skip

	/// <summary>
	/// Handed unchanged to each next step, so the whole chain reports to one caller.
	/// </summary>
	private OnFTUEClose	_callback;
	/// <summary>
	/// False from Open until the chat is visible. OnContinued ignores taps while it is false.
	/// </summary>
	private bool		_interactive = true;
	/// <summary>
	/// Assigned only in Lobby part 1 step 1 from the FTUEChangeName component, which
	/// OnSetPlayerNamePressed depends on.
	/// </summary>
	private TMP_InputField _nameFieldTMP;
	private Image		_mask;
	/// <summary>
	/// Holds the mask color that Open clears so that OnOpenChat can restore it.
	/// </summary>
	private Color		_savedMaskColor;
	/// <summary>
	/// Random AI name cut to 16 characters. It is shown as the input placeholder and sent when
	/// nothing else is entered.
	/// </summary>
	private string		_generatedName;
	/// <summary>
	/// Found under goChat on each Open. It is re-enabled only when SetFTUETexts sets new localized
	/// text.
	/// </summary>
	private TextEffect	teletype;

	/// <summary>
	/// Order matters here: the teletype is looked up before SetFTUETexts because that method
	/// restarts it with the new text length. OnOpen runs before the delay block, so anything it
	/// shows among goChat, tfFinger or delayedObjects is hidden again while the chat is delayed.
	/// </summary>
	public void Open ( OnFTUEClose callback )
	{
		gameObject.SetActive ( true );
		_callback		= callback;
		// Blocks OnContinued while setup runs. The delay branch below then decides when it turns
		// true.
		_interactive	= false;
		// 다음번 스탭을 선택하려면 세이브 필요함
		FTUEPopup.Save ( stepNo ); 
		// Example: with duration 3, Close runs 3 s after opening unless the player continues
		// first.
		if ( duration > 0f ) Invoke ( "Close", duration );
		teletype = goChat ? goChat.GetComponentInChildren<TextEffect> ( ) : null;
		// Kept disabled so that no typing effect plays unless SetFTUETexts restarts it with the
		// new text.
		if ( teletype != null ) teletype.enabled = false;
		// Lanugage
		SetFTUETexts ( );
		// Child
		OnOpen ( );
		// Delay
		if ( delayChat > 0f )
		{
			// Each delayed object stays hidden until OnOpenChat.
			foreach ( var go in delayedObjects ) go.SetActive ( false );
			if ( goMask != null )
			{
				Image mask		= goMask.GetComponent<Image> ( );
				// The color is saved before it is cleared because OnOpenChat restores it from this
				// field. The mask stays active but is invisible and cannot be clicked during the
				// delay.
				_savedMaskColor	= mask.color;
				mask.color	= Color.clear;
				var button	= goMask.GetComponent<Button> ( );
				if ( button != null ) button.enabled = false;
			}
			if ( goChat != null ) goChat.SetActive ( false );
			if ( tfFinger != null ) tfFinger.gameObject.SetActive ( false );

			// Example: with delayChat 1.5, the chat, finger and mask reappear and the step becomes
			// interactive 1.5 s after Open.
			Invoke ( "OnOpenChat", delayChat );
			_interactive	= false;
		}
		else
		{
			_interactive	= true;
		}
		// Raised on every Open, so each step in a chain logs its own funnel entry.
		Analytics.CustomEvent ( "funnel", new System.Collections.Generic.Dictionary<string, object> ( 
			) { { "funnel_step", funnelString }, } );
	}

	/// <summary>
	/// OnClose runs before nextStep is checked, so teardown that clears nextStep (Gacha step 1 with
	/// an open chest) ends the chain at this step. The next step's OnOpen then sees the scene state
	/// this step left behind.
	/// </summary>
	public void Close ( )
	{
		CancelInvoke ( "Close" );
		OnClose ( );
		gameObject.SetActive ( false );
		if ( nextStep != null ) nextStep.Open ( _callback );
		else if ( _callback != null ) _callback ( true );
		// Kills any DOTween tweens that use this component as target or id.
		DOTween.Kill ( this );
	}

	/// <summary>
	/// This is the only caller of SetActionPosition. Finger and mask placement therefore happens
	/// only for steps with delayChat above 0.
	/// </summary>
	private void OnOpenChat ( )
	{
		foreach ( var go in delayedObjects ) go.SetActive ( true );

		if ( goMask != null )
		{
			Image mask		= goMask.GetComponent<Image> ( );
			// Restores the color that Open saved, making the mask visible again.
			mask.color = _savedMaskColor;
			var button	= goMask.GetComponent<Button> ( );
			if ( button != null ) button.enabled = true;
		}
		if ( goChat != null ) goChat.SetActive ( true );
		if ( tfFinger != null ) tfFinger.gameObject.SetActive ( true );

		// Positions are read only now, after the delay, so targets opened during OnOpen (such as
		// SelectPvEPopup) have time to appear.
		SetActionPosition ( );
		_interactive	= true;
	}

	/// <summary>
	/// Builds the key "FTUE_&lt;GROUP&gt;_&lt;part&gt;_&lt;step&gt;". For example, Gacha with
	/// CURRENTPART 3 and stepNo 2 gives "FTUE_GACHA_3_2". The key is written to msg and to its
	/// LocalizeText, and then the bubble is resized to fit.
	/// </summary>
	private void SetFTUETexts ( )
	{
		string layBase = "FTUE";
		if ( group == FTUEStepGroup.Lobby ) layBase += "_LOBBY";
		else if ( group == FTUEStepGroup.Gacha ) layBase += "_GACHA";
		else if ( group == FTUEStepGroup.Upgrade ) layBase += "_UPGRADE";
		else if ( group == FTUEStepGroup.Arena ) layBase += "_ARENA";
		else layBase += "_MATCH";

		// Without a chat object, the key stays at group level and no text or size is set.
		if ( goChat != null )
		{
			layBase	+= string.Format ( "_{0}_{1}", FTUEPopup.CURRENTPART, stepNo );
			// Reassigned on every Open, so msg always refers to this chat's text.
			msg		= goChat.GetComponentInChildren<TMPro.TextMeshProUGUI> ( );
			LocalizeText locl = null;
			if ( msg != null ) locl = msg.gameObject.GetComponent<LocalizeText> ( );
			// For Lobby part 1 step 1 the key gains a "_1" suffix, as in "FTUE_LOBBY_1_1_1", and
			// the teletype is not restarted.
			if ( group == FTUEStepGroup.Lobby && FTUEPopup.CURRENTPART == 1 && stepNo == 1 )
			{
				// 단순 로컬라이제이션이 아니라 C#에서 변수 설정함
				if ( msg != null ) msg.text = LocalizationData.Get ( layBase + "_1" );
				// The LocalizeText key is kept equal to the key used for the text just set.
				if ( locl != null ) locl.localizationKey = layBase + "_1"; 
			}
			else if ( msg != null )
			{
				msg.text = LocalizationData.Get ( layBase );
				if ( locl != null ) locl.localizationKey = layBase; 

				if ( teletype != null )
				{
					teletype.enabled = true;
					// Restarts typing over the full length of the new string.
					teletype.ReStartTeletype ( msg.text.Length );
				}
			}

			// Forces a mesh rebuild so that textInfo.lineCount reflects the new text before the
			// height below is computed.
			msg.ForceMeshUpdate ( );
			Debug.LogFormat ( "FTUE String Line Count = {0}", msg.textInfo.lineCount );

			RectTransform bg = goChat.GetComponent<RectTransform> ( );
			// Extra height applies only to Match part 5 step 4, which adds 225. Height is fontSize
			// × lineCount + 195 + (newline count × paragraphSpacing) + this extra, and width is
			// kept. Example: font 40, 3 lines, one '\n' and spacing 10 give 120 + 195 + 10 = 325.
			// Lobby part 1 step 1 keeps its size.
			float addHeightPoints = 0f;
			if ( group == FTUEStepGroup.Match && FTUEPopup.CURRENTPART == 5 && stepNo == 4 ) addHeightPoints = 225f;

			// 로비 FTUE P01 S01 BG Size 조정 제외		
			if ( !( group == FTUEStepGroup.Lobby && FTUEPopup.CURRENTPART == 1 && stepNo == 1 ) )
				bg.sizeDelta	= new Vector2 ( bg.rect.width, msg.fontSize * msg.textInfo.lineCount + 195f 
						+ ( msg.text.Split ( '\n' ).Length - 1 ) * msg.paragraphSpacing + addHeightPoints );
		}
	}

	/// <summary>
	/// Moves tfFinger, and for Gacha also goMask, onto the button the player must press in this
	/// step. Positions come from scene singletons and static popup members. Combinations not listed
	/// leave positions unchanged.
	/// </summary>
	private void SetActionPosition ( )
	{
		Debug.Log ( "PART1 - before Lobby Group " );
		if ( group == FTUEStepGroup.Lobby )
		{
			Debug.Log ( "PART1 - before if CURRENTPART STAGE 1" );
			if ( FTUEPopup.CURRENTPART == 1 )
			{
				Debug.Log ( "PART1 - before if stepNo" );
				if ( stepNo == 2 )
				{
					Debug.Log ( "PART1 - before if tfFinger" );
					if ( tfFinger != null ) 
					{
						Debug.Log ( "PART1 - after if tfFinger" );
						// Points at the same stage button that OnOpen pulses for this step.
						tfFinger.position = SceneSingleton<LobbyStage>.Instance.stageButton.transform.position;
					}
				}
				else if ( stepNo == 3 )
				{
					if ( tfFinger != null ) 
					{
						Debug.Log ( "PART1 - after if tfFinger" );
						// Reads the start button of the stage popup that OnOpen opens for this
						// step, unless no next stage was found.
						tfFinger.position = SelectPvEPopup.tfStartButton.position;
					}
				}
			}
			else if ( FTUEPopup.CURRENTPART == 6 )
			{
				if ( stepNo == 3 )
				{
					// Tab 1 is the tab that OnClose scrolls to with PageScroll 1 for this step.
					// Step 5 below points at tab 2, which matches PageScroll 2.
					if ( tfFinger != null ) tfFinger.position = SceneSingleton<UIPageTabs>.Instance.pageTabs[1].goNormal.transform.position;
				}
				else if ( stepNo == 5 )
				{
					if ( tfFinger != null ) tfFinger.position = SceneSingleton<UIPageTabs>.Instance.pageTabs[2].goNormal.transform.position;
				}
			}
			else if ( FTUEPopup.CURRENTPART == 8 )
			{
				if ( stepNo == 2 )
				{
					if ( tfFinger != null ) tfFinger.position = SceneSingleton<UIPageTabs>.Instance.pageTabs[1].goNormal.transform.position;
				}
				else if ( stepNo == 3 )
				{
					// Part 8 points at team slot 1 and part 15 at slot 2, each for the creature it
					// introduces.
					if ( tfFinger != null ) tfFinger.position = SceneSingleton<UIMyTeam>.Instance.myTeams[1].goEquip.transform.position;
				}
				else if ( stepNo == 4 )
				{
					// Points at the giraffe entry whose count OnOpen step 2 may have raised to 1.
					if ( tfFinger != null ) tfFinger.position = SceneSingleton<UICreatures>.Instance.GetCreaturePos ( "creature_giraffe" );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 10 )
			{
				if ( stepNo == 1 )
				{
					if ( tfFinger != null ) tfFinger.position = SceneSingleton<UITopStar>.Instance.tfCollect_chest.position;
				}
			}
			else if ( FTUEPopup.CURRENTPART == 15 )
			{
				if ( stepNo == 2 )
				{
					if ( tfFinger != null ) tfFinger.position = SceneSingleton<UIPageTabs>.Instance.pageTabs[1].goNormal.transform.position;
				}
				else if ( stepNo == 3 )
				{
					if ( tfFinger != null ) tfFinger.position = SceneSingleton<UIMyTeam>.Instance.myTeams[2].goEquip.transform.position;
				}
				else if ( stepNo == 4 )
				{
					if ( tfFinger != null ) tfFinger.position = SceneSingleton<UICreatures>.Instance.GetCreaturePos ( "creature_llama" );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 20 )
			{
				if ( stepNo == 6 )
				{
					if ( tfFinger != null ) tfFinger.position = SceneSingleton<LobbyStage>.Instance.battleButton.transform.position;
				}
			}
		}
		else if ( group == FTUEStepGroup.Gacha )
		{
			if ( stepNo == 1 )
			{
				// Step 1 places both finger and mask on the first gacha button's chest icon, which
				// OnClose then presses through OnFTUEGachaPressed.
				if ( tfFinger != null ) tfFinger.position = SceneSingleton<LobbyStage>.Instance.gachaButtons[0].iconChest.transform.position;
				if ( goMask != null ) goMask.transform.position = SceneSingleton<LobbyStage>.Instance.gachaButtons[0].iconChest.transform.position;
			}
			else if ( stepNo == 2 )
			{
				FTUEPopup.Front ( );
				// The unlock button belongs to the chest popup that OnClose step 1 opened. Step
				// 2's OnClose then calls ChestInfoPopup.Unlock.
				if ( tfFinger != null ) tfFinger.position = ChestInfoPopup.GetUnlockButtonPos ( );
				if ( goMask != null ) goMask.transform.position = ChestInfoPopup.GetUnlockButtonPos ( );
			}
			else if ( stepNo == 4 )
			{
				if ( tfFinger != null ) tfFinger.position = SceneSingleton<LobbyStage>.Instance.gachaButtons[0].iconChest.transform.position;
				if ( goMask != null ) goMask.transform.position = SceneSingleton<LobbyStage>.Instance.gachaButtons[0].iconChest.transform.position;
			}
		}
		else if ( group == FTUEStepGroup.Upgrade )
		{
			if ( stepNo == 1 )
			{
				if ( tfFinger != null ) tfFinger.position = SceneSingleton<UIPageTabs>.Instance.pageTabs[1].goNormal.transform.position;
			}
			else if ( stepNo == 2 )
			{
				// Steps 2 and 3 point at the same slot. OnClose plays its "Clicked" trigger at
				// step 2 and opens CreaturePopup for its creature at step 3.
				if ( tfFinger != null ) tfFinger.position = UIMyTeam.FTUEUpgradeSlot.iconCreature.transform.position;
			}
			else if ( stepNo == 3 )
			{
				if ( tfFinger != null ) tfFinger.position = UIMyTeam.FTUEUpgradeSlot.iconCreature.transform.position;
			}
			else if ( stepNo == 4 )
			{
				if ( tfFinger != null ) tfFinger.position = CreaturePopup.GetUpgradeButtonPos ( );
			}
			else if ( stepNo == 5 )
			{
				FTUEPopup.Front ( );
			}
		}
	}

	/// <summary>
	/// Setup for each step, run from Open after the texts are set. Some steps open a popup whose
	/// close callback calls Close, so the chain advances when that popup is dismissed rather than
	/// through OnContinued.
	/// </summary>
	private void OnOpen ( )
	{
		if ( group == FTUEStepGroup.Lobby )
		{
			if ( FTUEPopup.CURRENTPART == 1 )
			{
				// Parts 1 to 5 all call FTUESetting(true). The CURRENTPART < 6 branch below covers
				// the parts after 1, because part 1 is matched first.
				SceneSingleton<UIPageTabs>.Instance.FTUESetting ( true );
				// changing Name
				if ( stepNo == 1 )
				{
					// for Name FTUE
					if ( SecurityPlayerPrefs.GetInt ( string.Format ( "SPROUTS_FTUE_NAME_SET" ), 0 ) == 1 )
					{
						// If a name was already set, the step tries to advance 0.2 s later.
						// OnContinued returns early while _interactive is false, so this advances
						// only when the chat is already visible by then.
						Invoke ( "OnContinued", 0.2f );
					}
					// Set input text with random name
					_generatedName	= AiData.GetRandomAIName ( );
					{
						// Requires an FTUEChangeName component on the same object, which supplies
						// the input field used by OnSetPlayerNamePressed.
						FTUEChangeName change = GetComponent<FTUEChangeName> ( );
						_nameFieldTMP = change.inputAccount;
						// Uses the same 16-character limit that OnSetPlayerNamePressed enforces. A
						// 20-character name keeps its first 16 characters.
						if ( _generatedName.Length > 16 ) _generatedName = _generatedName.Remove ( 16 );
						_nameFieldTMP.placeholder.GetComponent<TextMeshProUGUI> ( ).text = _generatedName;
					}
				}
				// Click Arktiv Battle button
				else if ( stepNo == 2 )
				{
					AnimatedButton stageBtn = SceneSingleton<LobbyStage>.Instance.stageButton;
					Animator anim	= stageBtn.GetComponent<Animator> ( );
					anim.enabled	= true;
					anim.SetTrigger ( "Pulse" );
					// goSetting becomes a child of this step, so it is hidden along with this
					// object when Close deactivates it.
					SceneSingleton<LobbyStage>.Instance.goSetting.transform.SetParent ( this.transform );
				}
				// Click Arktiv Battle Start button
				else if ( stepNo == 3 )
				{
					// Opens the stage after the last cleared one. With PvEStageNo 0 it asks for
					// stage 1, and a null result skips the popup.
					PvEData stage = PvEData.GetStage ( AccountManager.CurrentUser.PvEStageNo + 1 );
					if ( stage != null ) SelectPvEPopup.Open ( stage, false );
					SceneSingleton<LobbyStage>.Instance.goSetting.transform.SetParent ( this.transform );
					// To indicate Battle Start ( to discriminate FTUE ) to Battle only once!
					FTUEPopup.Front ( );
				}
			}
			else if ( FTUEPopup.CURRENTPART < 6 )
			{
				SceneSingleton<UIPageTabs>.Instance.FTUESetting ( true );
				AnimatedButton stageBtn = SceneSingleton<LobbyStage>.Instance.stageButton;
				GameObject goBattleDisabled = SceneSingleton<LobbyStage>.Instance.goBattleDisabled;
				// Parts 2 to 5 move the stage button and its disabled overlay under this step and
				// pulse the button.
				stageBtn.transform.SetParent ( this.transform );
				goBattleDisabled.transform.SetParent ( this.transform );
				Animator anim	= stageBtn.GetComponent<Animator> ( );
				anim.enabled	= true;
				anim.SetTrigger ( "Pulse" );
				SceneSingleton<LobbyStage>.Instance.goSetting.transform.SetParent ( this.transform );
			}
			else if ( FTUEPopup.CURRENTPART == 6 )
			{
				if ( stepNo == 1 )
				{
					// Dismissing the new-creature popup closes this step and opens the next one.
					LobbyNewCreaturePopup.Open ( "creature_axolotl", delegate ( )
					{
						Close ( );
					} );
				}
				else if ( stepNo == 6 )
				{
					FTUEPopup.Front ( );
					AnimatedButton stageBtn = SceneSingleton<LobbyStage>.Instance.stageButton;
					Animator anim	= stageBtn.GetComponent<Animator> ( );
					anim.enabled	= true;
					anim.SetTrigger ( "Pulse" );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 8 )
			{
				if ( stepNo == 1 )
				{
					// The giraffe is taken out of the team and each existing view is reloaded, so
					// the team starts without it before the popup introduces it.
					UserCreature giraffe = AccountManager.CurrentUser.GetTeam ( "creature_giraffe" );
					if ( giraffe != null )
					{
						// remove creature before open
						AccountManager.CurrentUser.RemoveTeam ( giraffe.cData.id );

						if ( SceneSingleton<UIMyTeam>.Instance != null )
							SceneSingleton<UIMyTeam>.Instance.Reload ( );

						if ( SceneSingleton<UICreatures>.Instance != null )
							SceneSingleton<UICreatures>.Instance.Reload ( );

						if ( SceneSingleton<LobbyStage>.Instance != null )
							SceneSingleton<LobbyStage>.Instance.Reload ( );
					}

					LobbyNewCreaturePopup.Open ( "creature_giraffe", delegate ( )
					{
						Close ( );
					} );
				}
				else if ( stepNo == 2 )
				{
					// add creature in store
					UserCreature giraffe = AccountManager.CurrentUser.GetCreature ( "creature_giraffe" );
					// Adds one giraffe only when the owned count is 0, so running the step again
					// does not add more. A null entry skips this.
					if ( giraffe != null && giraffe.count == 0 )
					{
						// adjust creature
						AccountManager.CurrentUser.AddCreature ( "creature_giraffe", 1 );
						SceneSingleton<UICreatures>.Instance.Reload ( );
					}
				}
				else if ( stepNo == 5 )
				{
					// Equips the giraffe, refreshes the three views where they exist and scrolls
					// to the team section.
					AccountManager.CurrentUser.EquipCreature ( "creature_giraffe" );

					if ( SceneSingleton<UIMyTeam>.Instance != null )
						SceneSingleton<UIMyTeam>.Instance.Reload ( );

					if ( SceneSingleton<UICreatures>.Instance != null )
						SceneSingleton<UICreatures>.Instance.Reload ( );

					if ( SceneSingleton<LobbyStage>.Instance != null )
						SceneSingleton<LobbyStage>.Instance.Reload ( );

					SceneSingleton<UITeamScroll>.Instance.MoveTeamSection ( );
				}
				else if ( stepNo == 6 )
				{
					AnimatedButton stageBtn = SceneSingleton<LobbyStage>.Instance.stageButton;
					Animator anim	= stageBtn.GetComponent<Animator> ( );
					anim.enabled	= true;
					anim.SetTrigger ( "Pulse" );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 10 )
			{
				if ( stepNo == 1 )
				{
					// Sends page 2 to the PageScroll listeners.
					UnityEventManager.TriggerIntEvent ( "PageScroll", 2 );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 15 )
			{
				if ( stepNo == 1 )
				{
					// Same sequence as part 8, using the llama: removal in step 1, stock in step
					// 2, equip in step 5 and a pulse in step 6.
					UserCreature llama = AccountManager.CurrentUser.GetTeam ( "creature_llama" );
					if ( llama != null )
					{
						// remove creature before open
						AccountManager.CurrentUser.RemoveTeam ( llama.cData.id );

						if ( SceneSingleton<UIMyTeam>.Instance != null )
							SceneSingleton<UIMyTeam>.Instance.Reload ( );

						if ( SceneSingleton<UICreatures>.Instance != null )
							SceneSingleton<UICreatures>.Instance.Reload ( );

						if ( SceneSingleton<LobbyStage>.Instance != null )
							SceneSingleton<LobbyStage>.Instance.Reload ( );
					}

					LobbyNewCreaturePopup.Open ( "creature_llama", delegate ( )
					{
						Close ( );
					} );
				}
				else if ( stepNo == 2 )
				{
					// add creature in store
					UserCreature llama = AccountManager.CurrentUser.GetCreature ( "creature_llama" );
					if ( llama != null && llama.count == 0 )
					{
						// adjust creature
						AccountManager.CurrentUser.AddCreature ( "creature_llama", 1 );
						SceneSingleton<UICreatures>.Instance.Reload ( );
					}
				}
				else if ( stepNo == 5 )
				{
					AccountManager.CurrentUser.EquipCreature ( "creature_llama" );
					if ( SceneSingleton<UIMyTeam>.Instance != null )
						SceneSingleton<UIMyTeam>.Instance.Reload ( );

					if ( SceneSingleton<UICreatures>.Instance != null )
						SceneSingleton<UICreatures>.Instance.Reload ( );

					if ( SceneSingleton<LobbyStage>.Instance != null )
						SceneSingleton<LobbyStage>.Instance.Reload ( );

					SceneSingleton<UITeamScroll>.Instance.MoveTeamSection ( );
				}
				else if ( stepNo == 6 )
				{
					AnimatedButton stageBtn = SceneSingleton<LobbyStage>.Instance.stageButton;
					Animator anim	= stageBtn.GetComponent<Animator> ( );
					anim.enabled	= true;
					anim.SetTrigger ( "Pulse" );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 20 )
			{
				if ( stepNo == 1 )
				{
					UnityEventManager.TriggerIntEvent ( "PageScroll", 2 );
					// Step 1 shows the disabled-battle overlay and the slot tip and hides the
					// medal. Step 2 reverses these with an unlock effect.
					SceneSingleton<LobbyStage>.Instance.goBattleDisabled.SetActive ( true );
					SceneSingleton<LobbyStage>.Instance.goMedal.SetActive ( false );
					SceneSingleton<LobbyStage>.Instance.goSlotFTUETip.SetActive ( true );
				}
				else if ( stepNo == 2 )
				{
					// open effect
					SceneSingleton<LobbyStage>.Instance.fxBattleUnlock.SetActive ( true );
					
					SceneSingleton<LobbyStage>.Instance.ShowDuelButton ( true );
					GameObject 		goMedal		= SceneSingleton<LobbyStage>.Instance.goMedal;
					goMedal.SetActive ( true );
					// Slide-in: the original x is kept, the medal jumps 1152 units right and then
					// tweens back over 1 s. With x = 0 it moves from 1152 to 0.
					float			posX		= goMedal.transform.localPosition.x;
					goMedal.transform.localPosition += Vector3.right * 1152f;
					goMedal.transform.DOLocalMoveX ( posX, 1f );
					SceneSingleton<LobbyStage>.Instance.goSlotFTUETip.SetActive ( false );
				}
				else if ( stepNo == 3 )
				{
					SceneSingleton<LobbyStage>.Instance.fxBattleUnlock.SetActive ( false );
				}
				else if ( stepNo == 6 )
				{
					Debug.Log ( "여기서 널 레프 나지 않을?" );
					GameObject 		goQR		= SceneSingleton<LobbyStage>.Instance.goQualifyRound;
					// Nothing happens when no qualify-round object exists.
					if ( goQR == null ) return;
					float			posX		= goQR.transform.localPosition.x;
					goQR.transform.localPosition += Vector3.right * 1152f;
					goQR.SetActive ( true );
					// Without a current round the method returns with goQR active and still
					// offset, before progress is set or the tween starts.
					if ( QualifyRound.Current == null ) return;
					// Progress is partIndex out of 5. A partIndex of 3 gives a fill of 0.6 and the
					// label "3/5".
					SceneSingleton<LobbyStage>.Instance.qrProgress.fillAmount = QualifyRound.Current.partIndex / 5f;
					SceneSingleton<LobbyStage>.Instance.qrStatus.text = "" + QualifyRound.Current.partIndex + "/" + 5;
					// Slides goQR back to its original x over 1 s with ease-out, as done for the
					// medal.
					LeanTween.moveLocalX ( goQR, posX, 1f ).setEaseOutQuad ( );
				}
			}
		}
		else if ( group == FTUEStepGroup.Gacha )
		{
			if ( stepNo == 1 ) // swipe Gacha PAge
			{
				UnityEventManager.TriggerIntEvent ( "PageScroll", 2 );
			}
		}
		else if ( group == FTUEStepGroup.Upgrade )
		{
			// Brings the tutorial layer to the front for the upgrade-button step.
			if ( stepNo == 4 ) // Click upgrade button
			{
				FTUEPopup.Front ( );
			}
		}
		else if ( group == FTUEStepGroup.Arena )
		{

		}
		else
		{
			// Match setup. Each step that shows goFTUEMask raises cells with SetSortingOrder(…,
			// 2). For every swap that OnClose makes for the same part and step, the swapped cell
			// is among the cells raised here; for example part 1 step 3 raises (2,4) and OnClose
			// swaps (2,4) right.
			if ( FTUEPopup.CURRENTPART == 1 )
			{
				if ( stepNo == 1 )
				{
					// The local swap lock set here is released in OnClose at part 1 step 4, when
					// the UI controllers are shown.
					SwapLock.Local = true;
					CreatureController.LoadFTUELocal ( );
					// Shifts the creature controller 2 units left while the damage and pause UI
					// stay hidden for the first match.
					CreatureController.Instance.transform.Translate ( Vector3.left * 2f );
					SceneSingleton<UIController>.Instance.goDamage.SetActive ( false );
					SceneSingleton<UIController>.Instance.goPause.SetActive ( false );
				}
				else if ( stepNo == 3 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 2, 4, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 2, 6, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 2, 7, 2 );
				}
				else if ( stepNo == 5 )
				{

					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 2 )
			{
				if ( stepNo == 1 )
				{
					CreatureController.LoadFTUELocal ( );
				}
				else if ( stepNo == 2 )
				{
					// Part 2 locks swaps at step 2 and unlocks them when step 3 opens, not when it
					// closes.
					SwapLock.Local = true;
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 3, 4, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 4, 3, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 4, 5, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 4, 6, 2 );
				}
				else if ( stepNo == 3 )
				{
					SwapLock.Local = false;
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 4, 4, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 5, 5, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 6, 4, 2 );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 3 )
			{
				if ( stepNo == 1 )
				{
					CreatureController.LoadFTUELocal ( );
				}
				else if ( stepNo == 2 )
				{
					SwapLock.Local = true;
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 2, 2, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 2, 3, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 2, 5, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 3, 4, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 4, 4, 2 );
				}
				else if ( stepNo == 3 )
				{
					SwapLock.Local = false;
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 3, 6, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 4, 4, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 4, 5, 2 );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 4 )
			{
				if ( stepNo == 1 )
				{
					CreatureController.LoadFTUELocal ( );
				}
				else if ( stepNo == 2 )
				{
					SwapLock.Local = true;
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 6, 4, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 5, 2, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 5, 3, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 5, 5, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 5, 6, 2 );
				}
				else if ( stepNo == 3 )
				{
					SwapLock.Local = false;
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 5, 4, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 5, 5, 2 );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 5 )
			{
				if ( stepNo == 1 )
				{
					CreatureController.LoadFTUELocal ( );
				}
				else if ( stepNo == 2 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 3, 4, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 4, 4, 2 );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 6 )
			{
				if ( stepNo == 1 )
				{
					CreatureController.LoadFTUELocal ( );
				}
				else if ( stepNo == 2 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 4, 5, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 5, 6, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 6, 6, 2 );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 7 )
			{
				if ( stepNo == 3 )
				{
					SwapLock.Local = true;
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 4, 4, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 5, 4, 2 );
				}
				else if ( stepNo == 4 )
				{
					SwapLock.Local = true;
				}
				else if ( stepNo == 5 )
				{
					// The FTUE lock and the ability's sorting order 2 are reset to false and 0 in
					// OnClose for this step.
					SwapLock.FTUELock = true;
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
					Item ability1 = SceneSingleton<PlayStage>.Instance.GetAbility1 ( );
					if ( ability1 != null ) ability1.SetSortingOrder ( 2 );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 8 )
			{
				if ( stepNo == 2 )
				{
					ObjectiveData data = ObjectiveData.Get ( "objective_obstacles_guard" );
					// Closing the objective popup closes this step. Later parts pass Close
					// directly, which has the same effect.
					ObjectivePopup.Open ( data, delegate ()
					{
						Close ( );
					} );
				}
				else if ( stepNo == 3 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 6, 1, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 5, 2, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 7, 2, 2 );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 10 )
			{
				if ( stepNo == 2 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 2, 7, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 3, 6, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 4, 6, 2 );
				}
				else if ( stepNo == 4 )
				{
					SwapLock.Local = true;
				}
			}
			else if ( FTUEPopup.CURRENTPART == 11 )
			{
				if ( stepNo == 2 )
				{
					ObjectiveData data = ObjectiveData.Get ( "objective_obstacles_freeze" );
					// Only step 1 of parts 21, 33, 41, 44, 61, 81, 101, 121, 141, 161, 181 and 201
					// does anything here: it opens the objective popup for that part.
					ObjectivePopup.Open ( data, Close );
				}
				else if ( stepNo == 3 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( true );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 2, 4, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 3, 4, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 4, 3, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 5, 4, 2 );
					SceneSingleton<PlayStage>.Instance.SetSortingOrder ( 6, 4, 2 );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 21 )
			{
				if ( stepNo == 1 )
				{
					ObjectiveData data = ObjectiveData.Get ( "objective_obstacles_fire" );
					ObjectivePopup.Open ( data, Close );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 33 )
			{
				if ( stepNo == 1 )
				{
					ObjectiveData data = ObjectiveData.Get ( "objective_powergem_bomb" );
					ObjectivePopup.Open ( data, Close );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 41 )
			{
				if ( stepNo == 1 )
				{
					ObjectiveData data = ObjectiveData.Get ( "objective_obstacles_shroom" );
					ObjectivePopup.Open ( data, Close );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 44 )
			{
				if ( stepNo == 1 )
				{
					ObjectiveData data = ObjectiveData.Get ( "objective_powergem_sweep" );
					ObjectivePopup.Open ( data, Close );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 61 )
			{
				if ( stepNo == 1 )
				{
					ObjectiveData data = ObjectiveData.Get ( "objective_obstacles_cage" );
					ObjectivePopup.Open ( data, Close );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 81 )
			{
				if ( stepNo == 1 )
				{
					ObjectiveData data = ObjectiveData.Get ( "objective_obstacles_storm" );
					ObjectivePopup.Open ( data, Close );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 101 )
			{
				if ( stepNo == 1 )
				{
					ObjectiveData data = ObjectiveData.Get ( "objective_obstacles_cloud" );
					ObjectivePopup.Open ( data, Close );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 121 )
			{
				if ( stepNo == 1 )
				{
					ObjectiveData data = ObjectiveData.Get ( "objective_obstacles_seed" );
					ObjectivePopup.Open ( data, Close );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 141 )
			{
				if ( stepNo == 1 )
				{
					ObjectiveData data = ObjectiveData.Get ( "objective_obstacles_wildgrowth" );
					ObjectivePopup.Open ( data, Close );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 161 )
			{
				if ( stepNo == 1 )
				{
					ObjectiveData data = ObjectiveData.Get ( "objective_obstacles_stump" );
					ObjectivePopup.Open ( data, Close );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 181 )
			{
				if ( stepNo == 1 )
				{
					ObjectiveData data = ObjectiveData.Get ( "objective_obstacles_blightinsect" );
					ObjectivePopup.Open ( data, Close );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 201 )
			{
				if ( stepNo == 1 )
				{
					ObjectiveData data = ObjectiveData.Get ( "objective_obstacles_boulder" );
					ObjectivePopup.Open ( data, Close );
				}
			}
		}
	}

	/// <summary>
	/// Teardown for each step. It runs in Close before this object is deactivated and before
	/// nextStep opens. Lobby, Gacha, Upgrade and Arena branches also store completion flags.
	/// </summary>
	private void OnClose ( )
	{
		if ( group == FTUEStepGroup.Lobby )
		{
			if ( FTUEPopup.CURRENTPART == 1 )
			{
				if ( stepNo == 3 ) // FTU Start Button
				{
					// Passes the press through to the stage popup's start button.
					SelectPvEPopup.FTUEBattlePressed ( );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 6 )
			{
				if ( stepNo == 3 ) // to My Team tap
				{
					// Scrolls to the team page and section that SetActionPosition pointed at for
					// this step.
					UnityEventManager.TriggerIntEvent ( "PageScroll", 1 );
					SceneSingleton<UITeamScroll>.Instance.MoveTeamSection ( );
				}
				else if ( stepNo == 5 ) // to Lobby tap
				{
					UnityEventManager.TriggerIntEvent ( "PageScroll", 2 );
					AnimatedButton stageBtn = SceneSingleton<LobbyStage>.Instance.stageButton;
					Animator anim	= stageBtn.GetComponent<Animator> ( );
					anim.enabled	= true;
					anim.SetTrigger ( "Pulse" );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 8 )
			{
				if ( stepNo == 2 )  // to My Team tap
				{
					UnityEventManager.TriggerIntEvent ( "PageScroll", 1 );
					SceneSingleton<UITeamScroll>.Instance.MoveTeamSection ( );
				}
				else if ( stepNo == 3 ) // to Enemy list
				{
					// Moves the team scroll to its creature section, where SetActionPosition's
					// next step finds the creature.
					SceneSingleton<UITeamScroll>.Instance.MoveCreatureSection ( true );
				}
				else if ( stepNo == 5 ) // to Lobby tap
				{
					UnityEventManager.TriggerIntEvent ( "PageScroll", 2 );
					AnimatedButton stageBtn = SceneSingleton<LobbyStage>.Instance.stageButton;
					Animator anim	= stageBtn.GetComponent<Animator> ( );
					anim.enabled	= true;
					anim.SetTrigger ( "Pulse" );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 10 )
			{
				if ( stepNo == 1 )
				{
					SceneSingleton<UITopStar>.Instance.OnGachaPressed ( );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 15 )
			{
				if ( stepNo == 2 ) // to My Team tap
				{
					UnityEventManager.TriggerIntEvent ( "PageScroll", 1 );
					SceneSingleton<UITeamScroll>.Instance.MoveTeamSection ( );
				}
				else if ( stepNo == 3 ) // to llama section
				{
					SceneSingleton<UITeamScroll>.Instance.MoveCreatureSection ( true );
				}
				else if ( stepNo == 5 ) // to Lobby tap
				{
					UnityEventManager.TriggerIntEvent ( "PageScroll", 2 );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 16 )
			{
				if ( stepNo == 1 )
				{
					// Part 16 step 1 opens the app review popup when it closes.
					BasePopup<AppReviewPopup>.Open ( );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 20 )
			{
				// Steps 1 to 4 of part 20 keep the lobby page (page 2) in view.
				if ( stepNo < 5 )
				{
					UnityEventManager.TriggerIntEvent ( "PageScroll", 2 );
				}
				else if ( stepNo == 5 )
				{
					AnimatedButton stageBtn = SceneSingleton<LobbyStage>.Instance.battleButton;
					Animator anim	= stageBtn.GetComponent<Animator> ( );
					anim.enabled	= true;
					anim.SetTrigger ( "Pulse" );
				}
				else if ( stepNo == 6 )
				{
					// Presses the battle button that SetActionPosition points at for this step.
					SceneSingleton<LobbyStage>.Instance.OnBattlePressed ( );
					Debug.Log ( "Adjust Content Complet: " + FTUEPopup.CURRENTPART );
				}
			}
			// The stage flag is never set for part 1. Parts 6, 8 and 15 set it from step 5 and
			// part 20 from step 6; other parts set it on any step. Example: part 8 step 3 saves
			// nothing, while step 5 saves the flag for part 8.
			if ( FTUEPopup.CURRENTPART != 1 )
			{
				if ( ( FTUEPopup.CURRENTPART != 6 || stepNo >= 5 )
						&& ( FTUEPopup.CURRENTPART != 8 || stepNo >= 5 )
						&& ( FTUEPopup.CURRENTPART != 15 || stepNo >= 5 )
						&& ( FTUEPopup.CURRENTPART != 20 || stepNo >= 6 ) )
						SecurityPlayerPrefs.SetInt ( string.Format ( "SPROUTS_FTUE_LOBBY_STAGE_{0}", FTUEPopup.CURRENTPART ), 1 );
			}
		}
		else if ( group == FTUEStepGroup.Gacha )
		{
			// Starts as LOCKED, so only steps 1 and 4 can report OPEN and set the gacha flag.
			UIGachaButtonState open = UIGachaButtonState.LOCKED;
			if ( stepNo == 1 )
			{
				open = SceneSingleton<LobbyStage>.Instance.gachaButtons[0].OnFTUEGachaPressed ( );

				// When the chest opens at step 1, the chain ends here and the callback receives
				// true.
				if ( open == UIGachaButtonState.OPEN ) nextStep = null;
			}
			else if ( stepNo == 2 )
			{
				ChestInfoPopup.Unlock ( );
			}
			else if ( stepNo == 4 )
			{
				open = SceneSingleton<LobbyStage>.Instance.gachaButtons[0].OnFTUEGachaPressed ( );
			}

			if ( open == UIGachaButtonState.OPEN )
				SecurityPlayerPrefs.SetInt ( "SPROUTS_FTUE_LOBBY_GACHA", 1 );
		}
		else if ( group == FTUEStepGroup.Upgrade )
		{
			if ( stepNo == 1 )
			{
				UnityEventManager.TriggerIntEvent ( "PageScroll", 1 );
				SceneSingleton<UITeamScroll>.Instance.MoveTeamSection ( );
			}
			else if ( stepNo == 2 ) // clicked ToolTipSlot
			{
				Animator anim = UIMyTeam.FTUEUpgradeSlot.iconCreature.GetComponent<Animator> ( );
				anim.SetTrigger ( "Clicked" );
			}
			else if ( stepNo == 3 ) // Open Creature Info popup
			{
				CreaturePopup.Open ( UIMyTeam.FTUEUpgradeSlot.creatureName );
			}
			else if ( stepNo == 4 ) // Create "FTUEUpgrade" info
			{
				CreaturePopup.OnFTUEUpgrade ( );
			}
			else if ( stepNo == 5 ) // Done success Upgrade action
			{
				if ( BasePopup<UpgradePopup>.IsOpen )
					BasePopup<UpgradePopup>.Close ( );
			}
			else if ( stepNo == 7 ) // Done TalkScript
			{
				BasePopup<CreaturePopup>.Close ( );
				UnityEventManager.TriggerIntEvent ( "PageScroll", 2 );
			}

			// Any upgrade step from 5 on marks the upgrade tutorial done.
			if ( stepNo >= 5 )
				SecurityPlayerPrefs.SetInt ( "SPROUTS_FTUE_LOBBY_UPGRADE", 1 );
		}
		else if ( group == FTUEStepGroup.Arena )
		{
			// Closing any Arena step marks the arena tutorial done.
			SecurityPlayerPrefs.SetInt ( "SPROUTS_FTUE_LOBBY_ARENA", 1 );
		}
		else
		{
			// Read for every match close but used only in the completion debug logs.
			int maxStep = FTUEPopup.Current.maxStep;
			if ( FTUEPopup.CURRENTPART == 1 )
			{
				if ( stepNo == 3 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
					// The mask is hidden first, then the swap is performed on the cell raised in
					// OnOpen for this step.
					SceneSingleton<PlayStage>.Instance.OnDoSwapItem ( 2, 4, SWAP_DIRECTION.RIGHT );
				}
				else if ( stepNo == 4 )
				{
					SwapLock.Local = false;
					// Step 4 unlocks swaps and shows the main, power-up and AI power-up
					// controllers.
					SceneSingleton<UIController>.Instance.Show ( );
					SceneSingleton<PowerUpController>.Instance.Show ( );
					SceneSingleton<AIPowerUpController>.Instance.Show ( );
				}
				else if ( stepNo == 5 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
				}

				if ( stepNo == maxStep ) Debug.Log ( "Adjust Content Complet: " + FTUEPopup.CURRENTPART );
			}
			else if ( FTUEPopup.CURRENTPART == 2 )
			{
				if ( stepNo == 2 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
					SceneSingleton<PlayStage>.Instance.OnDoSwapItem ( 3, 4, SWAP_DIRECTION.BOTTOM );
				}
				else if ( stepNo == 3 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
					SceneSingleton<PlayStage>.Instance.OnDoSwapItem ( 5, 5, SWAP_DIRECTION.LEFT );
				}

				if ( stepNo == maxStep ) Debug.Log ( "Adjust Content Complet: " + FTUEPopup.CURRENTPART );
			}
			else if ( FTUEPopup.CURRENTPART == 3 )
			{
				if ( stepNo == 2 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
					SceneSingleton<PlayStage>.Instance.OnDoSwapItem ( 2, 5, SWAP_DIRECTION.LEFT );
				}
				else if ( stepNo == 3 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
					SceneSingleton<PlayStage>.Instance.OnDoSwapItem ( 3, 6, SWAP_DIRECTION.BOTTOM );
				}

				if ( stepNo == maxStep ) Debug.Log ( "Adjust Content Complet: " + FTUEPopup.CURRENTPART );
			}
			else if ( FTUEPopup.CURRENTPART == 4 )
			{
				if ( stepNo == 2 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
					SceneSingleton<PlayStage>.Instance.OnDoSwapItem ( 6, 4, SWAP_DIRECTION.TOP );
				}
				else if ( stepNo == 3 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
					SceneSingleton<PlayStage>.Instance.OnDoSwapItem ( 5, 4, SWAP_DIRECTION.RIGHT );
				}

				if ( stepNo == maxStep ) Debug.Log ( "Adjust Content Complet: " + FTUEPopup.CURRENTPART );
			}
			else if ( FTUEPopup.CURRENTPART == 5 )
			{
				if ( stepNo == 2 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
					SceneSingleton<PlayStage>.Instance.OnDoSwapItem ( 3, 4, SWAP_DIRECTION.BOTTOM );
				}

				if ( stepNo == maxStep ) Debug.Log ( "Adjust Content Complet: " + FTUEPopup.CURRENTPART );
			}
			else if ( FTUEPopup.CURRENTPART == 6 )
			{
				if ( stepNo == 2 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
					SceneSingleton<PlayStage>.Instance.OnDoSwapItem ( 4, 5, SWAP_DIRECTION.RIGHT );
				}

				if ( stepNo == maxStep ) Debug.Log ( "Adjust Content Complet: " + FTUEPopup.CURRENTPART );
			}
			else if ( FTUEPopup.CURRENTPART == 7 )
			{
				if ( stepNo == 3 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
					SceneSingleton<PlayStage>.Instance.OnDoSwapItem ( 4, 4, SWAP_DIRECTION.BOTTOM );
				}
				else if ( stepNo == 4 )
				{
					SwapLock.Local = false;
				}
				else if ( stepNo == 5 )
				{
					SwapLock.FTUELock = false;
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
					// Returns the ability to sorting order 0 after the FTUE lock is released.
					Item ability1 = SceneSingleton<PlayStage>.Instance.GetAbility1 ( );
					if ( ability1 != null ) ability1.SetSortingOrder ( 0 );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 8 )
			{
				if ( stepNo == 3 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
					SceneSingleton<PlayStage>.Instance.OnDoSwapItem ( 6, 1, SWAP_DIRECTION.RIGHT );
				}
			}
			else if ( FTUEPopup.CURRENTPART == 10 )
			{
				if ( stepNo == 2 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
					SceneSingleton<PlayStage>.Instance.OnDoSwapItem ( 2, 7, SWAP_DIRECTION.LEFT );
				}
				else if ( stepNo == 4 )
				{
					// Releases the swap lock set in OnOpen for part 10 step 4.
					SwapLock.Local = false;
				}
			}
			else if ( FTUEPopup.CURRENTPART == 11 )
			{
				if ( stepNo == 3 )
				{
					SceneSingleton<PlayStage>.Instance.goFTUEMask.SetActive ( false );
					SceneSingleton<PlayStage>.Instance.OnDoSwapItem ( 4, 3, SWAP_DIRECTION.RIGHT );
				}
			}
		}
	}

	/// <summary>
	/// The first accepted tap finishes an unfinished teletype and the next tap closes the step.
	/// Taps before the chat is visible are ignored.
	/// </summary>
	public void OnContinued ( )
	{
		if ( _interactive == false ) return;

		if ( teletype != null && teletype.TeleTypeComplete == false )
		{
			teletype.CompleteTeletype ( );
		}
		else
			Close ( );
	}

	/// <summary>
	/// An empty field takes the placeholder, which holds the generated name. The else branch below
	/// therefore runs only when both field and placeholder are empty. Names over 16 characters show
	/// a warning and keep the step open.
	/// </summary>
	public void OnSetPlayerNamePressed ( )
	{
		if ( string.IsNullOrEmpty ( _nameFieldTMP.text ) )
			_nameFieldTMP.text = _nameFieldTMP.placeholder.GetComponent<TextMeshProUGUI> ( ).text;

		if ( _nameFieldTMP.text.Length > 16 )
		{
			WarningPopup.Open ( "ERROR_TITLE_GENERAL", "Up to 16 characters." );
			return;
		}

		if ( string.IsNullOrEmpty ( _nameFieldTMP.text ) == false )
		{
			BasePopup<LoadingPopup>.Open ( );
			// Regardless of errno, the loading popup closes, the name flag is saved and the step
			// closes. The top menu and the user_creation event happen only when errno is 0.
			Singleton<ApiSender>.Instance.P_USER_CHANGE_NAME ( _nameFieldTMP.text, ( recv ) =>
				{
					BasePopup<LoadingPopup>.Close ( );
					if ( recv[ "errno" ].n == 0 )
					{
						LobbyStage.OpenTopMenu ( );
						Analytics.CustomEvent ( "user_creation", new System.Collections.Generic.Dictionary<string, object> ( 
							) { { "username", _nameFieldTMP.text }, { "source", "client" }, } );
					}

					SecurityPlayerPrefs.SetInt ( string.Format ( "SPROUTS_FTUE_NAME_SET" ), 1 );
					Close ( );
				} );
		}
		else
		// Just Used Generated Name
		{
			// This path shows no loading popup and saves no name flag, but still closes the step
			// after the response.
			Singleton<ApiSender>.Instance.P_USER_CHANGE_NAME ( _generatedName, ( recv ) =>
				{
					if ( recv[ "errno" ].n == 0 ) LobbyStage.OpenTopMenu ( );

					Close ( );
				} );
		}
	}

	/// <summary>
	/// Starts login and then requests user info whether or not login succeeded. The lobby reloads
	/// only when the info request succeeds, and this step is not closed here.
	/// </summary>
	public void OnConnectFacebook ( )
	{
		Singleton<AccountManager>.Instance.FBLogin ( true, delegate ( bool success )
			{
				Singleton<AccountManager>.Instance.RequestUserInfo ( 0, delegate ( bool success2 )
					{
						if ( success2 ) SceneLoading.MoveLobby ( SceneMoveDirection.UpToDown );
					} );
			} );
	}
}
